/*
 * Drives a leaderboard window with a ranking section, which switches between a worldwide and a
 * per-country list, and a social section with friends, subscribers and invite sub-tabs. OnEnable
 * subscribes to button events from cupsInputHandler and OnDisable removes them. Each tab handler
 * stops the running poll, clears the previous scroll controller, shows its own panel and sends a
 * first request through ConnectionController; the ranking and friends tabs then start a coroutine
 * that asks again every three seconds. The callbacks use the shared fields _activeTab, _reqId and
 * _alive to drop replies that arrive after the tab changed, after a newer request went out, or
 * after the component was disabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JSTP;
using JSTP.Constants;
using JSTP.Types;
using JSTP.Utils;
using Localization;
using Stores;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

public class CupsLogicHandler : MonoBehaviour
{
	/// <summary>
	/// Which list is shown. Start sets Undefined so that the first tab handler call never matches
	/// the current tab and always runs its setup.
	/// </summary>
	private enum Tab
	{
		World,
		Country,
		Friends,
		Subscribers,
		Invite,
		Undefined
	}

	/// <summary>
	/// Source of every button event handled here. OnEnable subscribes to it directly, so it has to
	/// be assigned before the object is enabled.
	/// </summary>
	[SerializeField]
	private CupsInputHandler cupsInputHandler;

	/// <summary>
	/// Index 0 is the ranking tab button and index 1 is the social one. The handlers give the
	/// chosen button tabSprites[1] and the other tabSprites[0].
	/// </summary>
	[SerializeField]
	private GameObject[] tabs;

	/// <summary>
	/// Panels that pair with tabs by index. TopButtonHandler and SocialButtonHandler check each
	/// panel's activeSelf to decide whether a switch is needed.
	/// </summary>
	[SerializeField]
	private GameObject[] tabContents;

	[SerializeField]
	private GameObject cupsWindow; //окно (подложка)

	[SerializeField]
	private Sprite[] tabSprites;

	/// <summary>
	/// Its x scale is set to 1 for the ranking section and -1 for the social one, which mirrors the
	/// header toward the chosen tab. Its first two children are moved out during the flip so they
	/// are not mirrored.
	/// </summary>
	[SerializeField]
	private GameObject header;

	[SerializeField]
	private GameObject world;

	/// <summary>
	/// Shows the previous championship top and a countdown. Its TimerEnded event triggers a new
	/// championship info request.
	/// </summary>
	[SerializeField]
	private ChampionshipBanner _banner;

	[SerializeField]
	private GameObject country;

	[SerializeField]
	private Image worldButton;

	[SerializeField]
	private Image countryButton;

	[SerializeField]
	private GameObject friends;

	[SerializeField]
	private GameObject queries;

	[SerializeField]
	private GameObject invite;

	[SerializeField]
	private Image friendsButton;

	[SerializeField]
	private Image queriesButton;

	[SerializeField]
	private Image inviteButton;

	[SerializeField]
	private InputField findField;

	/// <summary>
	/// Badges that show the subscriber count on the social tab and on the subscribers sub-tab.
	/// </summary>
	[SerializeField]
	private GameObject socialNotification;

	[SerializeField]
	private GameObject queriesNotification;

	[SerializeField]
	private Text myIdText;

	[SerializeField]
	private GameObject _subscribersHintText;

	[SerializeField]
	private Text _inviteYourFriend;

	[SerializeField]
	private Text _countryButton;

	[SerializeField]
	private GameObject _cupsTopCellItemPrefab;

	[SerializeField]
	private GameObject _socialCellItemPrefab;

	[SerializeField]
	private SmoothScroll _worldTopScroll;

	[SerializeField]
	private SmoothScroll _countryTopScroll;

	[SerializeField]
	private SmoothScroll _friendsScroll;

	[SerializeField]
	private SmoothScroll _subscribersScroll;

	[SerializeField]
	private GameObject _loginWithFacebookButton;

	[SerializeField]
	private GameObject _loadingIndicator;

	private GameObject _windowFader;

	private GameController gameController;

	/// <summary>
	/// Last parsed list. Every tab callback writes to it, so it holds whichever reply was handled
	/// most recently.
	/// </summary>
	private PlayerForTop[] playersForTop;

	private int myPosition;

	private CupsTopScrollController _worldTopScrollController;

	private CupsTopScrollController _countryTopScrollController;

	private FriendsScrollController _friendsScrollController;

	private SubscribersScrollController _subscribersScrollController;

	/// <summary>
	/// Controller whose list is on screen. It is cleaned before another takes over and is null on
	/// the invite tab.
	/// </summary>
	private SmoothScrollController _activeScrollController;

	private Tab _activeTab;

	/// <summary>
	/// The single tracked polling coroutine. Every tab switch and ExitHandler stop it and clear it.
	/// </summary>
	private Coroutine _updatingListCoroutine;

	/// <summary>
	/// Incremented once per request. The world and country callbacks compare their captured copy
	/// against it, so only the newest reply is applied.
	/// </summary>
	private ulong _reqId;

	/// <summary>
	/// Set true in Start and false in OnDisable. Pending callbacks return early while it is false.
	/// </summary>
	private bool _alive;

	/// <summary>
	/// Builds the four scroll controllers, then opens the subscribers tab when the player has
	/// subscribers and the world ranking otherwise, and logs that choice as an analytics event. It
	/// reads gameController, which OnEnable sets; Unity calls OnEnable before Start.
	/// </summary>
	void Start ()
	{
		_alive = true;
		_worldTopScrollController = new CupsTopScrollController (_worldTopScroll, _cupsTopCellItemPrefab, this);
		_countryTopScrollController = new CupsTopScrollController (_countryTopScroll, _cupsTopCellItemPrefab, this);
		_friendsScrollController = new FriendsScrollController (_friendsScroll, _socialCellItemPrefab, this);
		_subscribersScrollController = new SubscribersScrollController (_subscribersScroll, _socialCellItemPrefab, this);
		_activeTab = Tab.Undefined;
		if (gameController.MyPlayerContext.Subscribers > 0) {
			// SocialButtonHandler first opens Friends and sends its request. QueriesButtonHandler
			// then moves to Subscribers, so the friends reply fails its _activeTab check and is
			// dropped.
			SocialButtonHandler ();
			QueriesButtonHandler ();
			Analytics.CustomEvent ("MainCups", new Dictionary<string, object> {
				{ "Notification", true }
			});
		} else {
			// When the ranking panel is inactive, TopButtonHandler already calls
			// WorldButtonHandler, and the next line returns at once because _activeTab is World.
			// When the panel is already active, TopButtonHandler does nothing and the next line
			// opens the world list.
			TopButtonHandler ();
			WorldButtonHandler ();
			Analytics.CustomEvent ("MainCups", new Dictionary<string, object> {
				{ "Notification", false }
			});
		}
	}

	void OnEnable ()
	{
		Debug.Log ("CupsWindow OnEnable");

		// Each += here has a matching -= in OnDisable, so repeated enable and disable cycles never
		// attach a handler twice.
		cupsInputHandler.ExitPressed					+= ExitHandler;
		cupsInputHandler.TopButtonPressed				+= TopButtonHandler;
		cupsInputHandler.SocialButtonPressed			+= SocialButtonHandler;
		cupsInputHandler.WorldButtonPressed				+= WorldButtonHandler;
		cupsInputHandler.CountryButtonPressed			+= CountryButtonHandler;
		cupsInputHandler.FriendsButtonPressed			+= FriendsButtonHandler;
		cupsInputHandler.QueriesButtonPressed			+= QueriesButtonHandler;
		cupsInputHandler.InviteButtonPressed			+= InviteButtonHandler;
		cupsInputHandler.FindPressed					+= FindRequestHandler;
		cupsInputHandler.InviteViaShareActionPressed	+= InviteViaShareAction;
		cupsInputHandler.LoginWithFacebookPressed		+= LoginWithFacebookHandler;
		
		_banner.TimerEnded += UpdateChampionshipInfo;

		if (gameController == null) {
			gameController = GameController.Instance;
		}

		gameController.MyPlayerContext.SubscribersCounterChanged +=
			SubscribersCounterChangedHandeler;
		// Called once by hand so the badges match the current count without waiting for a change.
		SubscribersCounterChangedHandeler (gameController.MyPlayerContext.Subscribers);

		LocalizationManager loc = LocalizationManager.Instance;
		// The localized template's placeholder is filled with the invite reward price.
		_inviteYourFriend.text = string.Format (
			loc.GetLocalizedValue ("inviteYourFriend"),
			AdditionalNumbersInfo.AdditionalPrices.InviteFriend
		);
		// The player's country code is used as the localization key, so the button shows that
		// key's localized text.
		_countryButton.text = loc.GetLocalizedValue (gameController.MyPlayerContext.CountryCode);
	}

	/// <summary>
	/// Undoes OnEnable. StopAllCoroutines ends any polling loop, and clearing _alive makes replies
	/// still in flight do nothing.
	/// </summary>
	void OnDisable ()
	{
		Debug.Log ("CupsWindow OnDisable");

		gameController.MyPlayerContext.SubscribersCounterChanged -=
			SubscribersCounterChangedHandeler;

		cupsInputHandler.ExitPressed					-= ExitHandler;
		cupsInputHandler.TopButtonPressed				-= TopButtonHandler;
		cupsInputHandler.SocialButtonPressed			-= SocialButtonHandler;
		cupsInputHandler.WorldButtonPressed				-= WorldButtonHandler;
		cupsInputHandler.CountryButtonPressed			-= CountryButtonHandler;
		cupsInputHandler.FriendsButtonPressed			-= FriendsButtonHandler;
		cupsInputHandler.QueriesButtonPressed			-= QueriesButtonHandler;
		cupsInputHandler.InviteButtonPressed			-= InviteButtonHandler;
		cupsInputHandler.FindPressed					-= FindRequestHandler;
		cupsInputHandler.InviteViaShareActionPressed	-= InviteViaShareAction;
		cupsInputHandler.LoginWithFacebookPressed		-= LoginWithFacebookHandler;

		_banner.TimerEnded -= UpdateChampionshipInfo;

		StopAllCoroutines ();
		_alive = false;
	}

	/// <summary>
	/// With a positive count, both badges show the number (3 gives "3"). With zero or less, their
	/// Image and Text are disabled while the badge objects stay active. If the subscribers tab is
	/// open, its list is reloaded.
	/// </summary>
	private void SubscribersCounterChangedHandeler (int subscribers)
	{
		if (subscribers > 0) {
			socialNotification.GetComponentInChildren<Text> ().text = subscribers.ToString ();
			queriesNotification.GetComponentInChildren<Text> ().text = subscribers.ToString ();

			socialNotification.GetComponentInChildren<Image> ().enabled = true;
			socialNotification.GetComponentInChildren<Text> ().enabled = true;
			queriesNotification.GetComponentInChildren<Image> ().enabled = true;
			queriesNotification.GetComponentInChildren<Text> ().enabled = true;
		} else {
			socialNotification.GetComponentInChildren<Image> ().enabled = false;
			socialNotification.GetComponentInChildren<Text> ().enabled = false;
			queriesNotification.GetComponentInChildren<Image> ().enabled = false;
			queriesNotification.GetComponentInChildren<Text> ().enabled = false;
		}
		if (_activeTab == Tab.Subscribers) {
			SetSubscribersTab ();
		}
	}

	/// <summary>
	/// Stops the poll and clears the list before the scale-down animation. The window is destroyed
	/// and the back panel hidden only in the animation's completion callback.
	/// </summary>
	private void ExitHandler ()
	{
		if (_updatingListCoroutine != null) {
			StopCoroutine (_updatingListCoroutine);
			_updatingListCoroutine = null;
		}
		if (_activeScrollController != null) {
			_activeScrollController.Clean ();
		}
		// Looked up before the animation starts, and the closure keeps this reference.
		var backPanel = GameObject.FindGameObjectWithTag ("Back Panel");
		UIObjectsScaler.Instance.ScaleObject (
			this.cupsWindow,
			ScalingDirections.Down,
			ScalingModes.Window,
			() => {
				Destroy (this.cupsWindow);
				backPanel.SetActive (false);
			}
		);
	}

	/// <summary>
	/// Acts only when the ranking panel is hidden. It shows the social badge again, because
	/// SocialButtonHandler hides it while the social section is open.
	/// </summary>
	private void TopButtonHandler ()
	{	
		if (!tabContents [0].activeSelf) {
			socialNotification.SetActive (true);
			tabs [0].GetComponent<Image> ().sprite = tabSprites [1];
			tabs [1].GetComponent<Image> ().sprite = tabSprites [0];
			GameObject myTitleSample = header.transform.GetChild (0).gameObject;
			GameObject myTitleLogo = header.transform.GetChild (1).gameObject;
			// The two header children are moved to the window and back around the scale change.
			// SetParent keeps world transforms by default, so they keep their orientation while
			// the header flips.
			myTitleSample.transform.SetParent (cupsWindow.transform);
			myTitleLogo.transform.SetParent (cupsWindow.transform);
			header.transform.localScale = new Vector3 (1, header.transform.localScale.y, header.transform.localScale.z);
			myTitleSample.transform.SetParent (header.transform);
			myTitleLogo.transform.SetParent (header.transform);
			tabContents [0].SetActive (true);
			tabContents [1].SetActive (false);
			// world is hidden first, and WorldButtonHandler shows it again as part of switching
			// the list.
			world.SetActive (false);
			WorldButtonHandler ();
		}
	}

	/// <summary>
	/// The order matters: stop the poll, hide the loader, clean the old controller, then switch.
	/// This keeps rows from the previous tab from staying on screen. The inactive sub-tab button is
	/// greyed to 0.65 and the active one is white.
	/// </summary>
	private void WorldButtonHandler ()
	{
		if (_activeTab != Tab.World) {
			if (_updatingListCoroutine != null) {
				StopCoroutine (_updatingListCoroutine);
				_updatingListCoroutine = null;
			}
			HideLoadingAnimation ();
			if (_activeScrollController != null) {
				_activeScrollController.Clean ();
			}
			_activeScrollController = _worldTopScrollController;
			_activeTab = Tab.World;

			country.SetActive (false);
			countryButton.color = new Color (0.65f, 0.65f, 0.65f);
			world.SetActive (true);
			worldButton.color = new Color (1f, 1f, 1f);
			// Championship info is fetched each time the world list opens, as well as when the
			// banner timer ends.
			UpdateChampionshipInfo ();
			UpdateGlobalTop ();
		}
	}

	// JSTP
	private void UpdateChampionshipInfo ()
	{
		// The reply's first element is an object with previousTop and endsUpTime. The countdown is
		// endsUpTime minus local time shifted by Timediff, divided by 1000: 1000090000 against
		// 1000000000 gives 90 seconds.
		ConnectionController.Instance.GetChampionshipInfo (
			(JSArray args, JSTP.JSTPError error) => {
				if (error == null) {
					var argsObj = (JSObject)args [0];
					var previousTop = (JSArray)argsObj ["previousTop"];
					var endsUpTime = (JSNumber)argsObj ["endsUpTime"];
					int timeToLeft = (int)(((long)endsUpTime - (TimeGetter.SystemTime + ConnectionController.Instance.Timediff)) / 1000);
					// The reply can arrive after the window is destroyed. Unity's overloaded ==
					// also treats a destroyed object as null.
					if (_banner != null) {
						_banner.SetUp (previousTop.ToStringArray (), timeToLeft);
					}
				} else {
					Debug.Log (error);
				}
			});
	}

	// JSTP
	private void UpdateGlobalTop ()
	{
		ShowLoadingAnimation ();
		// Each request takes a fresh id and the callback keeps its own copy in requestId, so a slow
		// reply can be told apart from the latest one.
		_reqId++;
		var requestId = _reqId;
		Debug.Log (string.Format ("Request global ({0})", requestId));
		ConnectionController.Instance.GetGlobalTop (
			(JSArray args, JSTP.JSTPError error) => {
				Debug.Log (string.Format ("Global response for ({0}), last ({1})", requestId, _reqId));
				if (!_alive || _activeTab != Tab.World || requestId != _reqId) {
					return;
				}
				// A refused request leaves the list empty; the poll below asks again.
				if (error != null) {
					HideLoadingAnimation ();
					_updatingListCoroutine = StartCoroutine (UpdateGlobalTopRepeating ());
					return;
				}
				var argsObj = (JSObject)args [0];
				var top = (JSArray)argsObj ["top"];
				playersForTop = PlayerForTop.ParseMany (top);
				// The player's index in the reply, or -1 from Array.FindIndex when the player is
				// not listed. UpdateList receives it as the player's rank.
				int myRank = Array.FindIndex (
					playersForTop, 
					player => player.PlayerId == gameController.MyPlayerContext.PlayerId);
				_worldTopScrollController.UpdateList (playersForTop, myRank);
				HideLoadingAnimation ();
				Debug.Log ("Global updated");
				// Polling starts only after the first reply has filled the list (or was refused). If
				// that reply is dropped as stale, no polling starts from it.
				_updatingListCoroutine = StartCoroutine (UpdateGlobalTopRepeating ());
			}
		);
	}

	// JSTP
	private IEnumerator UpdateGlobalTopRepeating ()
	{
		// Starts true so the first pass sends without delay.
		bool globalTopUpdated = true;

		while (true) {
			if (!globalTopUpdated) {
				yield return new WaitForSeconds (3f);
				continue;
			}
			globalTopUpdated = false;

			_reqId++;
			var requestId = _reqId;
			Debug.Log (string.Format ("Request global ({0})", requestId));
			ConnectionController.Instance.GetGlobalTop (
				(JSArray args, JSTP.JSTPError error) => {
					Debug.Log (string.Format ("Global response for ({0}), last ({1})", requestId, _reqId));
					if (!_alive || _activeTab != Tab.World || requestId != _reqId) {
						return;
					}
					// A refused request is asked again on the next pass.
					if (error != null) {
						globalTopUpdated = true;
						return;
					}
					var argsObj = (JSObject)args [0];
					var top = (JSArray)argsObj ["top"];
					playersForTop = PlayerForTop.ParseMany (top);
					int myRank = Array.FindIndex (
						playersForTop, 
						player => player.PlayerId == gameController.MyPlayerContext.PlayerId);
					_worldTopScrollController.UpdateList (playersForTop, myRank);
					globalTopUpdated = true;
					Debug.Log ("Global updated");
				}
			);

			yield return new WaitForSeconds (3f);
		}
	}

	/// <summary>
	/// Same flow as WorldButtonHandler for the country list, but without the championship request.
	/// </summary>
	private void CountryButtonHandler ()
	{
		if (_activeTab != Tab.Country) {
			if (_updatingListCoroutine != null) {
				StopCoroutine (_updatingListCoroutine);
				_updatingListCoroutine = null;
			}
			HideLoadingAnimation ();
			if (_activeScrollController != null) {
				_activeScrollController.Clean ();
			}
			_activeScrollController = _countryTopScrollController;
			_activeTab = Tab.Country;

			world.SetActive (false);
			worldButton.color = new Color (0.65f, 0.65f, 0.65f);
			country.SetActive (true);
			countryButton.color = new Color (1f, 1f, 1f);

			ShowLoadingAnimation ();
			// JSTP
			_reqId++;
			var requestId = _reqId;
			Debug.Log (string.Format ("Request country ({0})", requestId));
			ConnectionController.Instance.GetCountryTop (
				(JSArray args, JSTPError error) => {
					Debug.Log (string.Format ("Country response for ({0}), last ({1})", requestId, _reqId));
					// Drops the reply if the component is disabled, the tab changed, or a newer
					// request was sent.
					if (!_alive || _activeTab != Tab.Country || requestId != _reqId) {
						return;
					}
					// A refused request leaves the list empty; the poll below asks again.
					if (error != null) {
						HideLoadingAnimation ();
						_updatingListCoroutine = StartCoroutine (UpdateCountryTopRepeating ());
						return;
					}
					var argsObj = (JSObject)args [0];
					var top = (JSArray)argsObj ["top"];
					playersForTop = PlayerForTop.ParseMany (top);
					int myRank = Array.FindIndex (
						playersForTop, 
						player => player.PlayerId == gameController.MyPlayerContext.PlayerId);
					_countryTopScrollController.UpdateList (playersForTop, myRank);
					HideLoadingAnimation ();
					Debug.Log ("Country updated");
					_updatingListCoroutine = StartCoroutine (UpdateCountryTopRepeating ());
				}
			);
		}
	}

	// JSTP
	private IEnumerator UpdateCountryTopRepeating ()
	{
		bool countryTopUpdated = true;

		while (true) {
			if (!countryTopUpdated) {
				yield return new WaitForSeconds (3f);
				continue;
			}
			countryTopUpdated = false;

			_reqId++;
			var requestId = _reqId;
			Debug.Log (string.Format ("Request country ({0})", requestId));
			ConnectionController.Instance.GetCountryTop (
				(JSArray args, JSTPError error) => {
					Debug.Log (string.Format ("Country response for ({0}), last ({1})", requestId, _reqId));
					if (!_alive || _activeTab != Tab.Country || requestId != _reqId) {
						return;
					}
					// A refused request is asked again on the next pass.
					if (error != null) {
						countryTopUpdated = true;
						return;
					}
					var argsObj = (JSObject)args [0];
					var top = (JSArray)argsObj ["top"];
					playersForTop = PlayerForTop.ParseMany (top);
					int myRank = Array.FindIndex (
						playersForTop, 
						player => player.PlayerId == gameController.MyPlayerContext.PlayerId);
					_countryTopScrollController.UpdateList (playersForTop, myRank);
					countryTopUpdated = true;
					Debug.Log ("Country updated");
				}
			);

			yield return new WaitForSeconds (3f);
		}
	}

	/// <summary>
	/// Mirror of TopButtonHandler. It hides the social badge, flips the header to -1 and opens
	/// Friends.
	/// </summary>
	private void SocialButtonHandler ()
	{
		if (!tabContents [1].activeSelf) {
			socialNotification.SetActive (false);
			tabs [0].GetComponent<Image> ().sprite = tabSprites [0];
			tabs [1].GetComponent<Image> ().sprite = tabSprites [1];
			GameObject myTitleSample = header.transform.GetChild (0).gameObject;
			GameObject myTitleLogo = header.transform.GetChild (1).gameObject;
			myTitleSample.transform.SetParent (cupsWindow.transform);
			myTitleLogo.transform.SetParent (cupsWindow.transform);
			header.transform.localScale = new Vector3 (-1, header.transform.localScale.y, header.transform.localScale.z);
			myTitleSample.transform.SetParent (header.transform);
			myTitleLogo.transform.SetParent (header.transform);
			tabContents [0].SetActive (false);
			tabContents [1].SetActive (true);
			// friends is hidden first, and FriendsButtonHandler shows it again when it switches.
			friends.SetActive (false);
			FriendsButtonHandler ();
		}
	}

	/// <summary>
	/// Besides the common switch steps, it shows the login button when the account is not linked or
	/// not logged in. The friends list is updated without a rank index.
	/// </summary>
	private void FriendsButtonHandler ()
	{
		if (_activeTab != Tab.Friends) {
			if (_updatingListCoroutine != null) {
				StopCoroutine (_updatingListCoroutine);
				_updatingListCoroutine = null;
			}
			HideLoadingAnimation ();
			if (_activeScrollController != null) {
				_activeScrollController.Clean ();
			}
			_activeScrollController = _friendsScrollController;
			_activeTab = Tab.Friends;

			queries.SetActive (false);
			invite.SetActive (false);
			friends.SetActive (true);
			friendsButton.color = new Color (1, 1, 1);
			queriesButton.color = new Color (0.65f, 0.65f, 0.65f);
			inviteButton.color = new Color (0.65f, 0.65f, 0.65f);

			// True if either check fails, so the button hides only when the account is both linked
			// and logged in.
			bool isShowPanel = !gameController.FacebookComponent.IsLinked || !gameController.FacebookComponent.IsLoggedIn;
			_loginWithFacebookButton.SetActive (isShowPanel);

			ShowLoadingAnimation ();
			// JSTP
			_reqId++;
			var requestId = _reqId;
			ConnectionController.Instance.GetFriendsTop (
			(JSArray args, JSTP.JSTPError error) => {
				if (!_alive || _activeTab != Tab.Friends || requestId != _reqId) {
					return;
				}
				// A refused request leaves the list empty; the poll below asks again.
				if (error != null) {
					HideLoadingAnimation ();
					_updatingListCoroutine = StartCoroutine (UpdateFriendsTopRepeating ());
					return;
				}
				var argsObj = (JSObject)args [0];
				var top = (JSArray)argsObj ["top"];
				playersForTop = PlayerForTop.ParseMany (top);
				_friendsScrollController.UpdateList (playersForTop);
				HideLoadingAnimation ();
				_updatingListCoroutine = StartCoroutine (UpdateFriendsTopRepeating ());
			}
		);		
		}
	}

	// JSTP
	private IEnumerator UpdateFriendsTopRepeating ()
	{
		bool friendsTopUpdated = true;

		while (true) {
			if (!friendsTopUpdated) {
				yield return new WaitForSeconds (3f);
				continue;
			}

			friendsTopUpdated = false;
			ConnectionController.Instance.GetFriendsTop (
				(JSArray args, JSTPError error) => {
					Debug.Log("FriendsTop: " + args);
					if (!_alive || _activeTab != Tab.Friends) {
						return;
					}
					// A refused request is asked again on the next pass.
					if (error != null) {
						friendsTopUpdated = true;
						return;
					}
					var argsObj = (JSObject)args [0];
					var top = (JSArray)argsObj ["top"];
					playersForTop = PlayerForTop.ParseMany (top);
					_friendsScrollController.UpdateList (playersForTop);
					friendsTopUpdated = true;
				}
			);

			yield return new WaitForSeconds (3f);
		}
	}

	/// <summary>
	/// Opens the subscribers list and shows the player's own id. No polling starts;
	/// SubscribersCounterChangedHandeler reloads this list when the count changes.
	/// </summary>
	private void QueriesButtonHandler ()
	{
		if (_activeTab != Tab.Subscribers) {
			if (_updatingListCoroutine != null) {
				StopCoroutine (_updatingListCoroutine);
				_updatingListCoroutine = null;
			}
			HideLoadingAnimation ();
			if (_activeScrollController != null) {
				_activeScrollController.Clean ();
			}
			_activeScrollController = _subscribersScrollController;
			_activeTab = Tab.Subscribers;

			myIdText.text = gameController.MyPlayerContext.PlayerId;
			invite.SetActive (false);
			friends.SetActive (false);
			queries.SetActive (true);
			friendsButton.color = new Color (0.65f, 0.65f, 0.65f);
			queriesButton.color = new Color (1, 1, 1);
			inviteButton.color = new Color (0.65f, 0.65f, 0.65f);
			SetSubscribersTab ();
		}
	}

	// JSTP
	private void SetSubscribersTab ()
	{
		if (gameController.MyPlayerContext.Subscribers > 0) {
			_subscribersHintText.SetActive (false);
			ShowLoadingAnimation ();
			ConnectionController.Instance.GetSubscribers (
			(JSArray args, JSTP.JSTPError error) => {
				if (!_alive || _activeTab != Tab.Subscribers) {
					return;
				}
				// A refused request shows no list; the next counter change asks again.
				if (error != null) {
					HideLoadingAnimation ();
					return;
				}
				playersForTop = PlayerForTop.ParseMany ((JSArray) args [0]);
				if (playersForTop.Length > 0) {
					_subscribersScrollController.UpdateList (playersForTop);
				} else {
					_subscribersHintText.SetActive (true);
				}
				HideLoadingAnimation ();
			}
		);
		} else {
			_subscribersScrollController.Clean ();
			_subscribersHintText.SetActive (true);
		}
	}

	/// <summary>
	/// Has no list. Setting the active controller to null makes the next tab switch skip Clean.
	/// </summary>
	private void InviteButtonHandler ()
	{
		if (_activeTab != Tab.Invite) {
			if (_updatingListCoroutine != null) {
				StopCoroutine (_updatingListCoroutine);
				_updatingListCoroutine = null;
			}
			HideLoadingAnimation ();
			if (_activeScrollController != null) {
				_activeScrollController.Clean ();
			}
			// Null here tells later handlers there is nothing to clean.
			_activeScrollController = null;
			_activeTab = Tab.Invite;

			queries.SetActive (false);
			friends.SetActive (false);
			invite.SetActive (true);
			friendsButton.color = new Color (0.65f, 0.65f, 0.65f);
			queriesButton.color = new Color (0.65f, 0.65f, 0.65f);	
			inviteButton.color = new Color (1, 1, 1);
		}
	}

	// JSTP
	private void FindRequestHandler ()
	{
		if (findField.text != string.Empty) {
			ConnectionController.Instance.GetUserContext (new JSString (findField.text),
				(JSArray args, JSTP.JSTPError error) => {
					if (error == null) {
        				var context = (JSObject) args[0];
						ShowPlayerInfo (context);
					} else {
						LocalizationManager loc = LocalizationManager.Instance;
						DialogBox.Create (
							loc.GetLocalizedValue ("notification"),
							loc.GetLocalizedValue ("badId"));
					}
				});
			// Cleared as soon as the request is sent, before any reply. This also stops OnGUI from
			// sending again while Return is held, since OnGUI requires non-empty text.
			findField.text = string.Empty;
		}
	}

	/// <summary>
	/// The button stays non-interactable until the login callback runs, which blocks repeated
	/// presses. On success it refreshes friends and hides the button. The _alive checks cover
	/// callbacks that arrive after the window was disabled.
	/// </summary>
	private void LoginWithFacebookHandler ()
	{
		_loginWithFacebookButton.GetComponent<Button> ().interactable = false;
		gameController.FacebookComponent.LogIn ((bool success) => {
			if (success) {
				gameController.FacebookComponent.UpdateFriends ((bool updated) => Debug.Log ("Friends updated"));
				if (_alive) {
					_loginWithFacebookButton.SetActive (false);
				}
			}
			if (_alive) {
				_loginWithFacebookButton.GetComponent<Button> ().interactable = true;
			}
		});
	}

	/// <summary>
	/// Requests a short link that carries the player's id and shares a message with the invite
	/// code, the short link and store addresses. If the link request reports an error or anything
	/// throws, the same message is shared without the short link.
	/// </summary>
	private void InviteViaShareAction ()
	{
		try {
			BranchUniversalObject branchUniversalObject = new BranchUniversalObject ();
			branchUniversalObject.contentIndexMode = 1;
			branchUniversalObject.title = "BeGenius";
			branchUniversalObject.contentDescription = "Join your friends now on the battlefield of knowledge! Improve your genius!";
			Branch.registerView (branchUniversalObject);
			BranchLinkProperties branchLinkProperties = new BranchLinkProperties ();
			branchLinkProperties.feature = "sharing";
			branchLinkProperties.channel = "socials";
			// The player's id is attached to the link under the inviterId key.
			branchLinkProperties.controlParams ["inviterId"] = gameController.MyPlayerContext.PlayerId;
			Branch.getShortURL (branchUniversalObject, branchLinkProperties,
				(url, error) => {
					if (error != null) {
						Debug.Log ("BRANCH ERROR: " + error);
						string message = string.Format (
							"Join your friends now on the battlefield of knowledge! Improve your genius! Invite code: {0}\n",
							GameController.Instance.MyPlayerContext.PlayerId) +
						                 "AppStore: https://itunes.apple.com/app/begenius/idYOUR_APP_STORE_ID\nGooglePlay: https://play.google.com/store/apps/details?id=YOUR_PACKAGE_ID";
						NativeShare.Share (message, null, null, string.Empty, "text/html", false, "Select sharing app");
					} else {
						Debug.Log (string.Format ("BRANCH URL: {0}", url));
						string message = string.Format (
							"Join your friends now on the battlefield of knowledge! Improve your genius! Invite code: {0}\n",
							GameController.Instance.MyPlayerContext.PlayerId) +
						                 "Universal (recommended): " + url +
						                 "\nAppStore: https://itunes.apple.com/app/begenius/idYOUR_APP_STORE_ID\nGooglePlay: https://play.google.com/store/apps/details?id=YOUR_PACKAGE_ID";
						NativeShare.Share (message, null, null, string.Empty, "text/html", false, "Select sharing app");
					}
				});
		} catch (Exception) {
			// Fallback for any exception thrown while building or requesting the link, so sharing
			// still happens.
			string message = string.Format (
				"Join your friends now on the battlefield of knowledge! Improve your genius! Invite code: {0}\n",
				GameController.Instance.MyPlayerContext.PlayerId) +
			                 "AppStore: https://itunes.apple.com/app/begenius/idYOUR_APP_STORE_ID\nGooglePlay: https://play.google.com/store/apps/details?id=YOUR_PACKAGE_ID";
			NativeShare.Share (message, null, null, string.Empty, "text/html", false, "Select sharing app");
		}
	}

	/// <summary>
	/// Pressing Return in the focused search field submits it. OnGUI can run several times a frame,
	/// and the field clearing in FindRequestHandler is what keeps this to one request.
	/// </summary>
	private void OnGUI ()
	{
		if (findField.isFocused && findField.text != string.Empty && Input.GetKey (KeyCode.Return)) {
			FindRequestHandler ();
		}
	}

	/// <summary>
	/// The Animator is switched on and off together with the indicator object.
	/// </summary>
	private void ShowLoadingAnimation ()
	{
		_loadingIndicator.SetActive (true);
		_loadingIndicator.GetComponent<Animator> ().enabled = true;
	}

	private void HideLoadingAnimation ()
	{
		_loadingIndicator.GetComponent<Animator> ().enabled = false;
		_loadingIndicator.SetActive (false);
	}

	//JSTP
	public void ShowPlayerInfo (JSObject context)
	{
		GameObject placeForPlayerInfo = GameObject.FindGameObjectWithTag ("Player Info Place");
		placeForPlayerInfo.transform.GetChild(0).gameObject.SetActive (true);
		GameObject playerInfo = GameObject.FindGameObjectWithTag ("Main Scene")
			.GetComponent<MainSceneController> ().GetPlayerInfoWindow ();
		playerInfo.SetActive (true);
		playerInfo.GetComponent<RectTransform> ().localScale = Vector3.one;
		UIObjectsScaler.Instance.ScaleObject (playerInfo, ScalingDirections.Up, ScalingModes.Window);
		playerInfo.GetComponent<PlayerInfoController> ().SetPlayerInfo (context);
	}
}
