/*
 * Keeps one static GameState that is read from a JSON file in the persistent data path when an
 * instance is built and written back by Save after changes. The constructor then sets up Unity Ads
 * with a ShowOptions whose result callback rewards a bomb. ShowVideoAd stores the BoardController
 * that this callback later uses, so it must run before a rewarded video can finish.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using System;
using System.IO;

public class GameStateController {
	/// <summary>
	/// Static, so every instance shares it; building another instance reloads it from disk.
	/// </summary>
	private static GameState gameState;
	public BoardController mainController;
	private ShowOptions videoOptions;

	public GameStateController() {
		gameState = Load ();
		InitializeAdsTool ();
	}

	private void InitializeAdsTool() {
		string gameId = "YOUR_UNITY_ADS_GAME_ID";
		Advertisement.Initialize (gameId);
		videoOptions = new ShowOptions();
		videoOptions.resultCallback = AdCallbackHandler;
		RequestInterstitial ();
		RequestRewardVideo ();
	}

	public void InterstitialFailedToLoad(string error) {
		MNPopup popup = new MNPopup("InterstitialFailedToLoad", error);
		popup
			.AddAction("OK", delegate() { Debug.Log("InterstitialFailedToLoad : "+ error); });	
		popup.Show();
	}

	/// <summary>
	/// Only a finished video grants the bomb; skipped or failed results do nothing.
	/// </summary>
	private void AdCallbackHandler(ShowResult result) {
		switch (result) {
		case ShowResult.Finished: mainController.RewardBomb(); break;
		default: break;
		}
	}

	private void RequestRewardVideo() {
	}

	private void RequestInterstitial() {
	}

	public void HandleAdDisplayed(object sender, EventArgs args) {
		gameState.adPoint = 0;
		Save ();
	}

	public void AddLevel() {
		gameState.level++;
		gameState.adPoint += 2;
		Save ();
	}

	public void NextLevel() {
		ShowAd ();
		Save ();
	}

	public void NewGame() {
		ShowAd ();
		Save ();
	}

	public void ReplayGame() {
		ShowAd ();
		Save ();
	}

	public void ResetLevel() {
		// Stored levels start at 98, so GetLevel reports 98 - 97 = 1 here.
		gameState.level = 98;
		gameState.numOfFreeBomb = 1;
		Save ();
	}

	public void ShowAd() {
	}

	public void ShowVideoAd(BoardController mainController) {
		this.mainController = mainController;
		// A free bomb is spent and saved before any ad is shown; with none left and no ad ready,
		// nothing happens.
		if (gameState.numOfFreeBomb > 0) {
			gameState.numOfFreeBomb--;
			Save ();
			mainController.RewardBomb ();
		} else if(Advertisement.IsReady()) {
			Advertisement.Show ("rewardedVideo", videoOptions);
		}
	}

	public int GetLevel() {
		return gameState.level - 97;
	}

	public int GetNumOfFreeBomb() {
		return gameState.numOfFreeBomb;
	}

	// Save and load data
	public void Save (){
		File.WriteAllText (Application.persistentDataPath + "/savedGames.gd", JsonUtility.ToJson (gameState));
	}

	public GameState Load(){
		// A missing file, an ArgumentException while parsing, or a null result all fall back to a
		// new GameState.
		if(File.Exists (Application.persistentDataPath + "/savedGames.gd")) {
			try {
				GameState gameState = JsonUtility.FromJson<GameState> (File.ReadAllText (Application.persistentDataPath + "/savedGames.gd"));
				if (gameState != null)
					return gameState;
			} catch (ArgumentException) {
			}
		}
		return new GameState();
	}
}
