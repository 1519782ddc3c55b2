/*
 * Runs a scripted tutorial as one coroutine. It shows seven texts in turn, pausing three times
 * until MatchTiles is called and four times until SpawnNewWave is called. Between steps it toggles
 * the spawning flags on GameController.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Tutorial : MonoBehaviour
{
	public GameObject Tiles1;
	public GameObject Tiles2;
	public GameObject Tiles3;

	public GameObject tutorialText1;
	public GameObject tutorialText2;
	public GameObject tutorialText3;
	public GameObject tutorialText4;
	public GameObject tutorialText5;
	public GameObject tutorialText6;
	public GameObject tutorialText7;

	public static Tutorial instance;
	
	private bool _waitForMatch;
	private bool _waitForSpawn;

	public void Awake()
	{
		instance = this;
	}
	
	IEnumerator Start ()
	{
		// Timer spawning stays off through the first five steps. Spawning when there are no moves
		// is turned on after the first match.
		GameController.instance.enableSpawningOnTimer = false;
		
		Tiles1.SetActive(true);
		ShowTutorialText(tutorialText1);
		_waitForMatch = true;
		while (_waitForMatch)
		{
			yield return null;
		}

		GameController.instance.enableSpawningIfNoMoves = true;
		HideTutorialText(tutorialText1);
		ShowTutorialText(tutorialText2);
		_waitForMatch = true;
		while (_waitForMatch)
		{
			yield return null;
		}
		
		HideTutorialText(tutorialText2);
		ShowTutorialText(tutorialText3);
		_waitForMatch = true;
		while (_waitForMatch)
		{
			yield return null;
		}
		
		HideTutorialText(tutorialText3);
		ShowTutorialText(tutorialText4);
		_waitForSpawn = true;
		while (_waitForSpawn)
		{
			yield return null;
		}
		
		HideTutorialText(tutorialText4);
		ShowTutorialText(tutorialText5);
		_waitForSpawn = true;
		while (_waitForSpawn)
		{
			yield return null;
		}
		
		HideTutorialText(tutorialText5);
		ShowTutorialText(tutorialText6);
		// Timer spawning is on only while the sixth text waits for a spawn. It is off during the
		// seventh, then turned back on before FinishTutorial.
		GameController.instance.enableSpawningOnTimer = true;
		
		_waitForSpawn = true;
		while (_waitForSpawn)
		{
			yield return null;
		}
		GameController.instance.enableSpawningOnTimer = false;
		
		HideTutorialText(tutorialText6);
		ShowTutorialText(tutorialText7);
		_waitForSpawn = true;
		while (_waitForSpawn)
		{
			yield return null;
		}
		GameController.instance.enableSpawningOnTimer = true;
		
		HideTutorialText(tutorialText7);
		GameController.instance.FinishTutorial();
		
		yield return null;
	}

	/// <summary>
	/// The flag is set true just before each wait, so a call made before that point is lost.
	/// </summary>
	public void SpawnNewWave()
	{
		_waitForSpawn = false;
	}

	public void MatchTiles()
	{
		_waitForMatch = false;
	}

	private void ShowTutorialText(GameObject tutorialText)
	{
		tutorialText.SetActive(true);
		// From() animates from transparent and 1 unit lower to the text's current look and place.
		tutorialText.GetComponent<Text>().DOFade(0, 0.5f).From();
		var newP = tutorialText.transform.position;
		newP.y -= 1;
		tutorialText.transform.DOMoveY(newP.y, 0.5f).From();
	}
	
	private void HideTutorialText(GameObject tutorialText)
	{
		// Fades out while rising 1 unit, then deactivates the text once the move completes.
		tutorialText.GetComponent<Text>().DOFade(0, 0.5f);
		var newP = tutorialText.transform.position;
		newP.y += 1;
		tutorialText.transform.DOMoveY(newP.y, 0.5f).OnComplete(() =>
		{
			tutorialText.SetActive(false);
		});
	}
}
