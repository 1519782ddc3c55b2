using DG.Tweening;
using UnityEngine;
#pragma warning disable 219
#pragma warning disable 618
#pragma warning disable 612
#pragma warning disable 414
#pragma warning disable 168

// Basic animations and a Sequence
public class Sequences : MonoBehaviour
{
    public Transform target;

    // Use this for initialization
    void Start()
    {
        Sequence mySequence = DOTween.Sequence();
        mySequence.Append(target.DOMoveY(2, 1)); // Move up
        mySequence.Join(target.DORotate(new Vector3(0f, 135f, 0f), 1)); // Join a rotation to the previous move
        mySequence.Append(target.DOScaleY(0.2f, 1)); // Scale along Y
        // Duration() is 2 s at this point, so the X move spans both appended steps; it must come
        // after the Appends.
        mySequence.Insert(0, target.DOMoveX(4f, mySequence.Duration()).SetRelative()); // Move along X for the whole Sequence, starting immediately
        // Four Yoyo loops play forward, back, forward and back.
        mySequence.SetLoops(4, LoopType.Yoyo); // Set the whole Sequence to loop 4 times
    }
}
