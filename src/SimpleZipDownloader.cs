/*
 * Downloads two zip archives for a given version, characters first and then the map, and shows
 * progress on a UI bar while each one loads. Each archive is unpacked into the app's persistent
 * data folder. LoadAssets stores the callback and the URLs, then chains two Download coroutines:
 * the map download starts only from the finish delegate of the characters download. OnDownloadDone
 * then hides the bar and calls the stored callback. When a request fails, Download shows a dialog
 * and waits for the user and for the network. It then restarts itself with the same finish
 * delegate.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Localization;

public class SimpleZipDownloader : MonoBehaviour
{
	public GameObject assetsProgressBar;
	public Text currentProgress;
	public Text aimProgress;
	
	private AssetBundlesLoadedCallback _callback;
	private string _charsUrl;
	private string _mapUrl;
	private float _mapAssetSize;
	private float _charsAssetsSize;
	/// <summary>
	/// Fill image of the bar's first child, cached in Start; LoadAssets before Start leaves it null
	/// and Download would throw on it.
	/// </summary>
	private Image _progressValue;

	private enum BundleType
	{
		Chars,
		Map
	}

	public delegate void AssetBundlesLoadedCallback();
	private delegate void OnFinish();

	void Start()
	{
		_progressValue = assetsProgressBar.transform.GetChild(0).GetComponent<Image>();
	}

	public void LoadAssets(string version, AssetBundlesLoadedCallback cb)
	{
		_callback = cb;
		SetupUrls(version);
		assetsProgressBar.SetActive(true);
		StartCoroutine(Download(BundleType.Chars, () =>
		{
			StartCoroutine(Download(BundleType.Map, OnDownloadDone));
		}));
	}

	private void SetupUrls(string version)
	{
		// The base URL comes from the GAME_ASSETS environment variable, with a fixed host used
		// when it is unset.
		var assets = System.Environment.GetEnvironmentVariable("GAME_ASSETS") ?? "https://assets.example";
		// Index {1} is the base and {0} the version, so version "1.2" gives
		// "<base>/1.2/Android/MapAssetBundle.zip".
		_mapUrl = string.Format("{1}/{0}/Android/MapAssetBundle.zip", version, assets);
		_mapAssetSize = (int)AssetBundlesSizes.Map;

		_charsUrl = string.Format("{1}/{0}/Android/CharAssetBundles.zip", version, assets);
		_charsAssetsSize = (int)AssetBundlesSizes.StandartQuality;
	}

	private void OnDownloadDone()
	{
		Debug.Log("Done");
		assetsProgressBar.SetActive(false);
		_callback();
	}

	private IEnumerator Download(BundleType type, OnFinish onFinish)
	{
		_progressValue.fillAmount = 0;
		currentProgress.text = "0";

		int aimSize;
		string url;

		if(type == BundleType.Chars)
		{
			aimSize = (int)_charsAssetsSize;
			url = _charsUrl;
		}
		else
		{
			aimSize = (int)_mapAssetSize;
			url = _mapUrl;
		}

		aimProgress.text = aimSize + " MB";

		WWW www = new WWW(url);
		// One wait object is reused to poll progress and the retry conditions every half second.
		WaitForSeconds wait = new WaitForSeconds(0.5f);
		bool gotMessage = false;

		while (www.progress < 1)
		{
			Debug.Log(string.Format("Progress - {0}%. from {1}", www.progress * 100, www.url));
			_progressValue.fillAmount = www.progress;
			// The shown megabytes are the size scaled by progress and truncated, so 30 MB at 0.55
			// shows 16.
			currentProgress.text = ((int)(aimSize * www.progress)).ToString();
			yield return wait;
		}

		if(www.progress >= 1)
		{
			_progressValue.fillAmount = 1;
			currentProgress.text = aimSize.ToString();
		}

		// Waits until the request has fully completed before its error and bytes are read.
		yield return www;

		// A failed request (no network, or an error from the server) shows the dialog and is downloaded
		// again once the network is there.
		if(Application.internetReachability == NetworkReachability.NotReachable || !string.IsNullOrEmpty(www.error))
		{
			Debug.Log(www.error ?? "NetworkReachability.NotReachable!");
			www.Dispose();
			LocalizationManager lm = LocalizationManager.Instance;
			DialogBox.Create(lm.GetLocalizedValue("downloadingError"), lm.GetLocalizedValue("checkYourConnection"), "Ok", () =>
			{
				gotMessage = true;
			});

			while (!gotMessage)
			{
				yield return wait;
			}

			while (Application.internetReachability == NetworkReachability.NotReachable)
			{
				yield return wait;
			}

			// The retry runs as a new coroutine and this one ends, so each failure repeats the
			// dialog-and-wait cycle.
			StartCoroutine(Download(type, onFinish));

			yield break;
		}

		if (www.isDone)
		{
			byte[] dataZip = www.bytes;
			www.Dispose();
			string filePath = Application.persistentDataPath;
			Directory.CreateDirectory(filePath);
			// The whole archive is held in memory as bytes and extracted before onFinish moves on
			// to the next step.
			ZipFile.UnZip(filePath, dataZip);
			onFinish();
		}
	}
}
