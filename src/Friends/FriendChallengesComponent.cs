/*
 * Shows friend challenges to the player one dialog at a time. Invites from the connection are
 * queued, and a flag keeps a second dialog from opening while one is on screen. Each outcome other
 * than a successful accept calls a shared callback that clears the flag and moves to the next
 * invite. A successful accept, or CancelAllChallenges from elsewhere, clears the whole queue.
 */
using System.Collections.Generic;
using Controllers;
using JSTP.Constants;
using JSTP.Types;
using Localization;
using UnityEngine;

namespace Friends
{
	/// <summary>
	/// Реализует обработку вызова на поединок, полученного от друга
	/// </summary>
	public class FriendChallengesComponent
	{
		public FriendChallengesComponent(GameController gameController)
		{
            _gameController = gameController;
            ConnectionController.Instance.ChallengeFromFriendReceived += ProcessChallengesFromFriend;
		}

        /// <summary>
        /// Empties the queue and resets the flag; a dialog already on screen is not closed here.
        /// </summary>
        public void CancelAllChallenges()
        {
            _processing = false;
            _invites.Clear();
        }
 
        public void ProcessChallengesFromFriend(JSArray invites)
        {
            for (var i = 0; i < invites.Length; i++)
            {
                _invites.Enqueue((JSObject)invites[i]);
            }

            // If the queue was empty nothing is shown and the flag stays false, so the next batch
            // starts processing at once.
            if (!_processing) ProcessNextChallenge();
        }

        private void ProcessNextChallenge()
        {
            if (_invites.Count > 0)
                ProcessChallengeFromFriend(_invites.Dequeue(), 
                    () =>
                    {
                        _processing = false;
                        ProcessNextChallenge();
                    });
        }

        private void ProcessChallengeFromFriend(JSObject invite, System.Action declinedCallback)
        {
            _processing = true;
            var inviter = (JSObject)invite["inviter"];

            // The remaining time is the invite's end time minus the local time corrected by the
            // connection's time difference, both in milliseconds; for example 15000 ms left gives
            // a 15-second dialog.
            var timerEnd = (double)(JSNumber)invite["timerEnd"];
            var timeout = timerEnd - (TimeGetter.SystemTime + ConnectionController.Instance.Timediff);
            var timeoutInSeconds = ((float) timeout)/1000;

            //if invite has expired - silently decline it
            if (timeoutInSeconds < 0)
            {
                declinedCallback();
                return;
            }

            var playerId = (JSString)inviter["playerId"];

            var inviterRealName = (JSString)inviter["realName"];
            var name = (JSString)inviter["name"];
            // The name field is preferred; the real name is used only when the name is null.
            string enemyName = name ?? inviterRealName;
            var lm = LocalizationManager.Instance;
            var message = string.Format(lm.GetLocalizedValue("yourFriendInvitesYou"), enemyName);
            var acceptAction = new System.Action(() =>
            {
                _gameController.CheckFightAvailability(() =>
                {
                    ConnectionController.Instance.AcceptChallenge(playerId,
                        new Callback((arguments, error) =>
                        {
                            // A successful accept drops every queued invite; on error the player
                            // is told the challenge was cancelled, and the dialog's OK moves on to
                            // the next invite.
                            if (error == null)
                            {
                                Debug.Log("Accepted without errors");
                                CancelAllChallenges();
                            }
                            else
                            {
                                DialogBox.Create(lm.GetLocalizedValue("invitation"),
                                    lm.GetLocalizedValue("challengeCanceled"),
                                    "ok", declinedCallback, false, null);
                            }
                        }));
                }, () =>
                {
                    CancelAllChallenges();
                });
            });
            var declineAction = new System.Action(() => ConnectionController.Instance.DeclineChallenge(
                playerId,
                new Callback((arguments, error) =>
                {
                    // The next invite is processed whether or not the decline request failed.
                    declinedCallback();
                    if (error == null)
                    {
                        Debug.Log("Declined without errors");
                    }
                    else
                    {
                        Debug.Log("Error on decline: " + error);
                    }
                })));

            var dialog = DialogBox.Create(lm.GetLocalizedValue("invitation"),
                message, lm.GetLocalizedValue("accept"),
                acceptAction,
                lm.GetLocalizedValue("cancel"), declineAction, false,
                declinedCallback);
            // The dialog closes itself when the invite expires, using the same remaining time
            // computed above.
            dialog.GetComponent<DialogBox>().CloseAfterDelay(timeoutInSeconds);
        }
        
        private readonly GameController _gameController;
        private bool _processing;
        private readonly Queue<JSObject> _invites = new Queue<JSObject>();
	}
}
