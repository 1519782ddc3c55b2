using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.TortaRa
{
    /// <summary>
    /// Shows a score on the Text beside it, for any value the score takes.
    /// </summary>
    public class ScoreImage : MonoBehaviour
    {
        public void SetScore(int score)
        {
            GetComponent<Text>().text = score.ToString();
        }
    }
}
