/*
 * Starts two endless yoyo tweens, each moving a cube by (-2, 2, 0) from where it starts over one
 * second, after setting DOTween's global options.
 */
using DG.Tweening;
using UnityEngine;
using DG.Tweening.Plugins.Options;
#pragma warning disable 219
#pragma warning disable 618
#pragma warning disable 612
#pragma warning disable 414
#pragma warning disable 168

public class Basics : MonoBehaviour
{
    public Transform cubeA;
    public Transform cubeB;

    void Start()
    {
        DOTween.Init(recycleAllByDefault:false, useSafeMode:true, logBehaviour:LogBehaviour.ErrorsOnly);

        cubeA.DOMove(new Vector3(-2, 2, 0), 1).SetRelative().SetLoops(-1, LoopType.Yoyo);
        // Same motion as cubeA, built from a getter and setter instead of the shortcut.
        DOTween.To(() => cubeB.position, x => cubeB.position = x, new Vector3(-2, 2, 0), 1).SetRelative().SetLoops(-1, LoopType.Yoyo);
    }
}
