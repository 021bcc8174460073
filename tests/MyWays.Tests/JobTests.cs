/*
 * End-to-end checks, one per user job, that drive the app's screens on the device runtime through
 * a Phone and read back the screen text, the device log and the server's archive files. Most tests
 * start from LogIn, which leaves the main menu stopped with origin Domicile, then issue tap, type,
 * pick, wait, gps and cell commands in a user's order. Waits and Until deadlines are sized against
 * the app's own delays. The transfer test briefly points the process-wide MYWAYS_WS_URL at a slow
 * listener and then sets it back.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using MyWays.Android.WS_MyWays;
using Xunit;

namespace MyWays.Tests
{
	/// <summary>
	/// One test a job, through the app's screens on the device runtime.
	/// </summary>
	public class JobTests
	{
		[Fact]
		public void FirstRunShowsTheDisclaimerThenTheLoginChoice()
		{
			using(Phone l_Phone = new Phone())
			{
				Assert.Contains("== DisclaimerActivity ==", l_Phone.Screen);
				// The log is checked for the notification raised at start-up, with its id as
				// written in the log.
				Assert.Contains("notification 19622110: MyWays", l_Phone.Log);
				// The disclaimer is expected to give way on its own within 7 seconds, to a first
				// screen with no back button.
				string l_Screen = l_Phone.Until("== SelectLoginRegisterActivity ==", 7);
				Assert.Contains("BtnConnect", l_Screen);
				Assert.DoesNotContain("BtnBack", l_Screen);
				// After a restart the disclaimer is expected not to come back, so the login choice
				// is up almost at once.
				l_Phone.Restart();
				l_Phone.Do("wait 0.1");
				Assert.Contains("== SelectLoginRegisterActivity ==", l_Phone.Screen);
			}
		}

		[Fact]
		public void RegisterShowsTheNoticeThenTheOriginChoice()
		{
			using(Phone l_Phone = new Phone())
			{
				l_Phone.Do("wait 5.5", "tap BtnRegister", "type INP_LOGIN paul", "type INP_BIRTHYEAR 1990", "type INP_MAIL paul@example.org",
					"type INP_PASSWORD pw", "type INP_CONFIRMPASS pw", "tap BTN_VALID");
				Assert.Contains("== RegistrationDisclaimerACtivity ==", l_Phone.Screen);
				// The new account is checked straight on the service, apart from the screens.
				Assert.Equal("OK", new Services(l_Phone.Server.Url).AUTHENTICATE("paul", "pw"));
				// The registration notice is expected to move on by itself to the origin choice.
				l_Phone.Until("== SelectOriginActivity ==", 7);
			}
		}

		[Fact]
		public void LogInLeadsToTheOriginList()
		{
			using(Phone l_Phone = new Phone())
			{
				l_Phone.Register("marie", "secret");
				l_Phone.Do("wait 5.5", "tap BtnConnect", "type InpLogin marie", "type InpPassword secret", "tap BtnValid");
				string l_Screen = l_Phone.Screen;
				Assert.Contains("== SelectOriginActivity ==", l_Screen);
				// The origin list shows positions, from 0 for Domicile up to 7 for waiting for a
				// connection.
				Assert.Contains("0: Domicile", l_Screen);
				Assert.Contains("7: Attente d'une correspondance", l_Screen);
			}
		}

		[Fact]
		public void ChosenOriginStartsTheRecord()
		{
			using(Phone l_Phone = new Phone())
			{
				l_Phone.Register("marie", "secret");
				// Picking position 1 makes Travail the origin.
				l_Phone.Do("wait 5.5", "tap BtnConnect", "type InpLogin marie", "type InpPassword secret", "tap BtnValid", "pick listViewMotifs 1");
				string l_Screen = l_Phone.Screen;
				Assert.Contains("TxtMainStatus [TextView] ETAT : ARRET", l_Screen);
				Assert.Contains("TxtStatusInfos [TextView] Travail", l_Screen);
				// Choosing the origin is expected to log a short 100 ms vibration.
				Assert.Contains("vibrate 100 ms", l_Phone.Log);
			}
		}

		[Fact]
		public void MainMenuShowsBothStatesIgnoresBackAndFollowsTheToggle()
		{
			using(Phone l_Phone = new Phone().LogIn())
			{
				// Back on the main menu is ignored, so the stopped menu stays.
				l_Phone.Do("back");
				string l_Screen = l_Phone.Screen;
				Assert.Contains("BtnFillActivity", l_Screen);
				Assert.DoesNotContain("BtnChangeToStop", l_Screen);
				Assert.Contains("ToggleRecording [ToggleButton] Enregistrement (on)", l_Screen);

				// Recording is toggled off before the movement is started; answering yes is
				// expected to switch it back on.
				l_Phone.Do("tap ToggleRecording", "tap BtnChangeToMvt");
				Assert.Contains("== StartMvtActivity ==", l_Phone.Screen);
				l_Phone.Do("tap BtnStartMoveYes");
				l_Screen = l_Phone.Screen;
				Assert.Contains("ETAT : DEPLACEMENT", l_Screen);
				Assert.Contains("ToggleRecording [ToggleButton] Enregistrement (on)", l_Screen);
				Assert.Contains("BtnFillMode", l_Screen);
				Assert.DoesNotContain("BtnFillActivity", l_Screen);

				// Toggling recording while moving is expected to end the movement and stop
				// recording.
				l_Phone.Do("tap ToggleRecording");
				l_Screen = l_Phone.Screen;
				Assert.Contains("ETAT : ARRET", l_Screen);
				Assert.Contains("Enregistrement (off)", l_Screen);
			}
		}

		[Fact]
		public void StartOfMovementAnsweredNoYesOrNotAtAll()
		{
			using(Phone l_Phone = new Phone().LogIn())
			{
				l_Phone.Do("tap BtnChangeToMvt", "tap BtnStartMoveNo");
				Assert.Contains("ETAT : ARRET", l_Phone.Screen);
				l_Phone.Do("tap BtnChangeToMvt", "tap BtnStartMoveYes");
				Assert.Contains("ETAT : DEPLACEMENT", l_Phone.Screen);

				// Unanswered, the start question is still up after 29 s, and the movement is
				// expected to start by itself within 5 s more.
				l_Phone.Do("tap ToggleRecording", "tap BtnChangeToMvt", "wait 29");
				Assert.Contains("== StartMvtActivity ==", l_Phone.Screen);
				l_Phone.Until("ETAT : DEPLACEMENT", 5);
			}
		}

		[Fact]
		public void EndOfMovementArrivedOrMovingAgain()
		{
			using(Phone l_Phone = new Phone().LogIn())
			{
				// Answering that the movement goes on keeps the moving state.
				l_Phone.Do("tap BtnChangeToMvt", "tap BtnStartMoveYes", "tap BtnChangeToStop", "tap BtnStopMoveAgain");
				Assert.Contains("ETAT : DEPLACEMENT", l_Phone.Screen);

				// Arrived asks for the destination, position 1, then for the mode used, after
				// which the state is stopped at that destination.
				l_Phone.Do("tap BtnChangeToStop", "tap BtnStopMoveArrived", "pick ListMotifs 1");
				Assert.Contains("== SelectModeActivity ==", l_Phone.Screen);
				l_Phone.Do("pick LstModes 0");
				string l_Screen = l_Phone.Screen;
				Assert.Contains("ETAT : ARRET", l_Screen);
				Assert.Contains("TxtStatusInfos [TextView] Travail", l_Screen);
			}
		}

		[Fact]
		public void EndOfMovementChangeOfModeAndWaitingForAConnection()
		{
			using(Phone l_Phone = new Phone().LogIn())
			{
				// Mode 0 is shown while moving; ending with a change of mode sets the shown mode
				// back to the placeholder.
				l_Phone.Do("tap BtnChangeToMvt", "tap BtnStartMoveYes", "tap BtnFillMode", "pick LstModes 0");
				Assert.Contains("TxtStatusInfos [TextView] A pied", l_Phone.Screen);
				l_Phone.Do("tap BtnChangeToStop", "tap BtnStopMoveChgMode");
				Assert.Contains("TxtStatusInfos [TextView] --?--", l_Phone.Screen);

				// Picking mode 5 after a change of mode is still expected to show the placeholder.
				l_Phone.Do("tap BtnChangeToStop", "tap BtnStopMoveChgMode", "pick LstModes 5");
				Assert.Contains("TxtStatusInfos [TextView] --?--", l_Phone.Screen);

				// Waiting for a connection with a chosen mode stops the movement and shows that
				// waiting activity as the status.
				l_Phone.Do("tap BtnChangeToStop", "tap BtnStopMoveWaitingCorresp", "pick LstModes 4");
				string l_Screen = l_Phone.Screen;
				Assert.Contains("ETAT : ARRET", l_Screen);
				Assert.Contains("TxtStatusInfos [TextView] Attente d'une correspondance", l_Screen);

				// Leaving the mode choice with Back applies nothing once its delay has passed.
				l_Phone.Do("tap BtnChangeToMvt", "tap BtnStartMoveYes", "tap BtnChangeToStop", "tap BtnStopMoveWaitingCorresp", "back", "wait 31",
					"tap BtnReadMvt", "tap BtnInfosBack");
				Assert.Contains("ETAT : DEPLACEMENT", l_Phone.Screen);
			}
		}

		[Fact]
		public void EndOfMovementWithoutAnswerStops()
		{
			using(Phone l_Phone = new Phone().LogIn())
			{
				// Unanswered, the end question is still up after 29 s and is expected to stop the
				// movement within 5 s more.
				l_Phone.Do("tap BtnChangeToMvt", "tap BtnStartMoveYes", "tap BtnChangeToStop", "wait 29");
				Assert.Contains("== StopMvtActivity ==", l_Phone.Screen);
				l_Phone.Until("ETAT : ARRET", 5);
			}
		}

		[Fact]
		public void ChosenModeIsShownWhileMoving()
		{
			using(Phone l_Phone = new Phone().LogIn())
			{
				l_Phone.Do("tap BtnChangeToMvt", "tap BtnStartMoveYes", "tap BtnFillMode");
				// Position 4 in the mode list is the bus and tram entry, the one picked next.
				Assert.Contains("4: Bus / Tram", l_Phone.Screen);
				l_Phone.Do("pick LstModes 4");
				Assert.Contains("TxtStatusInfos [TextView] Bus / Tram", l_Phone.Screen);
			}
		}

		[Fact]
		public void ChosenDestinationIsShownWhileStopped()
		{
			using(Phone l_Phone = new Phone().LogIn())
			{
				l_Phone.Do("tap BtnFillActivity");
				// The destination chooser opens from the stopped menu with its own header.
				Assert.Contains("TextHeader [TextView] Veuillez renseigner votre destination", l_Phone.Screen);
				l_Phone.Do("pick ListMotifs 4");
				string l_Screen = l_Phone.Screen;
				Assert.Contains("ETAT : ARRET", l_Screen);
				Assert.Contains("TxtStatusInfos [TextView] Loisirs", l_Screen);
			}
		}

		[Fact]
		public void InfosShowTheCurrentActivityThenCloseThemselves()
		{
			using(Phone l_Phone = new Phone().LogIn())
			{
				l_Phone.Do("tap BtnReadActivity");
				string l_Screen = l_Phone.Screen;
				Assert.Contains("TxtInfosTitle [TextView] Mon Activité", l_Screen);
				Assert.Contains("TxtInfosActivity [TextView] Domicile", l_Screen);
				// No gps command has been sent, so the GPS reads unavailable and no successful
				// transfer date is shown.
				Assert.Contains("TxtInfosGpsState [TextView] Indisponible", l_Screen);
				Assert.Contains("TxtInfosLastSucessfullTransfert [TextView] --?--", l_Screen);
				// While stopped, the infos screen has no mode line.
				Assert.DoesNotContain("TxtInfosMode", l_Screen);
				l_Phone.Do("tap BtnInfosBack");
				Assert.Contains("== MainMenuActivity ==", l_Phone.Screen);
			}
		}

		[Fact]
		public void AboutShowsVersionCellAndPosition()
		{
			using(Phone l_Phone = new Phone().LogIn())
			{
				// The cell command gives MCC and MNC joined, then LAC and CID; the about screen
				// shows 20801 split into 208 and 01.
				l_Phone.Do("cell 20801 12 345", "gps 45.5 5.25", "tap BtnOptions", "tap ButtonAbout");
				string l_Screen = l_Phone.Screen;
				Assert.Contains("TxtAboutValueVersion [TextView] MyWays Version 1.0", l_Screen);
				Assert.Contains("TxtAboutValueMNC [TextView] 01", l_Screen);
				Assert.Contains("TxtAboutValueCID [TextView] 345", l_Screen);
				// Concatenation formats the double in the current culture, matching how the screen
				// is expected to print it.
				Assert.Contains("TxtAboutValueLatitude [TextView] " + 45.5, l_Screen);
				// Before any transfer, the date reads NaN while the status already reads OK.
				Assert.Contains("TxtAboutValueLastTransfertDate [TextView] NaN", l_Screen);
				Assert.Contains("TxtAboutValueLastTransfertStatus [TextView] OK", l_Screen);

				// A CDMA cell replaces the previous one, and its CID is expected to show NaN.
				l_Phone.Do("cdma 20801", "tap BtnAboutBack", "tap ButtonAbout");
				l_Screen = l_Phone.Screen;
				Assert.Contains("TxtAboutValueMCC [TextView] 208", l_Screen);
				Assert.Contains("TxtAboutValueCID [TextView] NaN", l_Screen);
			}
		}

		[Fact]
		public void OptionsLeadToTheAccountChoiceAndBack()
		{
			using(Phone l_Phone = new Phone().LogIn())
			{
				l_Phone.Do("tap BtnOptions", "tap ButtonAccount");
				Assert.Contains("BtnBack [Button] Retour", l_Phone.Screen);
				// Cancel on the parameters returns to the options screen, and its back button
				// returns to the main menu.
				l_Phone.Do("tap BtnBack", "tap ButtonParameters", "tap BtnCancel", "tap ButtonBack");
				Assert.Contains("== MainMenuActivity ==", l_Phone.Screen);
			}
		}

		[Fact]
		public void ParametersAreSavedAndReloadedAfterARestart()
		{
			using(Phone l_Phone = new Phone().LogIn())
			{
				l_Phone.Do("tap BtnOptions", "tap ButtonParameters");
				string l_Screen = l_Phone.Screen;
				Assert.Contains("txtParamLogin [TextView] marie", l_Screen);
				Assert.Contains("EditParamLocPeriod [EditText] 60", l_Screen);
				Assert.Contains("EditParamTransfertPeriod [EditText] 120", l_Screen);
				// Restart keeps the same device data folder, so these changes must be read back
				// from what the app stored there.
				l_Phone.Do("type EditParamLocPeriod 15", "type EditParamMvtDephThresold 80", "tap ToggleParamMvtAlert", "tap BtnValid");
				l_Phone.Restart();
				l_Phone.Do("tap BtnOptions", "tap ButtonParameters");
				l_Screen = l_Phone.Screen;
				Assert.Contains("EditParamLocPeriod [EditText] 15", l_Screen);
				Assert.Contains("EditParamMvtDephThresold [EditText] 80", l_Screen);
				Assert.Contains("ToggleParamMvtAlert [ToggleButton] Alerte mouvement (on)", l_Screen);
			}
		}

		[Fact]
		public void TransferSendsTheRecordsToTheServer()
		{
			using(Phone l_Phone = new Phone().LogIn())
			{
				// A movement is started first, so the upload holds every record kind checked
				// below.
				l_Phone.Do("tap BtnChangeToMvt", "tap BtnStartMoveYes", "tap BtnOptions", "tap ButtonTransfert", "tap BtnConfirmationYes");
				Assert.Contains("== MainMenuActivity ==", l_Phone.Screen);
				string l_Archive = File.ReadAllText(l_Phone.Server.ArchiveFile("Marie "));
				foreach(string l_Tag in new[] { "INIT;", "LOC;", "TRIP;", "DEP;" })
				{
					// Each record kind must start a line; prefixing CRLF to both sides lets the
					// very first line match too.
					Assert.Contains("\r\n" + l_Tag, "\r\n" + l_Archive);
				}
				l_Phone.Do("tap BtnOptions", "tap ButtonAbout");
				// A successful transfer replaces the NaN success date.
				Assert.DoesNotContain("TxtAboutValueLastSuccessTransfertDate [TextView] NaN", l_Phone.Screen);

				// Records added while an upload is under way are kept for the next one.
				string l_Sent = File.ReadAllText(l_Phone.Server.ArchiveFile("marie"));
				// A second listener on the same host and port, under /Slow/, answers the TRANSFERT
				// call with true after holding it 2.5 s, keeping the upload under way while
				// records accrue.
				HttpListener l_Slow = new HttpListener();
				l_Slow.Prefixes.Add(l_Phone.Server.Url.Replace("/MyWays_WS/MyWaysServices.asmx", "/Slow/"));
				l_Slow.Start();
				// Only one request is accepted; its body is read in full before the delayed
				// answer.
				l_Slow.BeginGetContext(i_Result =>
				{
					HttpListenerContext l_Context = l_Slow.EndGetContext(i_Result);
					new StreamReader(l_Context.Request.InputStream).ReadToEnd();
					Thread.Sleep(2500);
					byte[] l_Answer = Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
						+ "<TRANSFERTResponse xmlns=\"http://tempuri.org/\"><TRANSFERTResult>true</TRANSFERTResult></TRANSFERTResponse></soap:Body></soap:Envelope>");
					l_Context.Response.ContentType = "text/xml; charset=utf-8";
					l_Context.Response.OutputStream.Write(l_Answer, 0, l_Answer.Length);
					l_Context.Response.Close();
				}, null);
				// A 1 s localisation period lets new records appear during the 2.5 s the slow
				// listener holds the upload.
				l_Phone.Do("tap BtnAboutBack", "tap ButtonParameters", "type EditParamLocPeriod 1", "tap BtnValid", "tap ButtonTransfert");
				// The variable is switched only around the confirming tap, so that upload alone
				// goes to the slow listener.
				Environment.SetEnvironmentVariable("MYWAYS_WS_URL", l_Phone.Server.Url.Replace("/MyWays_WS/MyWaysServices.asmx", "/Slow/"));
				l_Phone.Do("tap BtnConfirmationYes");
				Environment.SetEnvironmentVariable("MYWAYS_WS_URL", l_Phone.Server.Url);
				l_Slow.Close();
				l_Phone.Do("tap BtnOptions", "tap ButtonTransfert", "tap BtnConfirmationYes");
				// Whatever the archive gained beyond its earlier content is expected to begin with
				// a localisation record.
				Assert.StartsWith("LOC;", File.ReadAllText(l_Phone.Server.ArchiveFile("marie")).Substring(l_Sent.Length));
			}
		}

		[Fact]
		public void GpsDistanceAndSpeedSwitchTheStateWithoutAlert()
		{
			using(Phone l_Phone = new Phone().LogIn())
			{
				// A 1 s localisation period lets each gps command take effect within the short
				// waits.
				l_Phone.Do("tap BtnOptions", "tap ButtonParameters", "type EditParamLocPeriod 1", "tap BtnValid", "tap ButtonBack");
				// Two fixes at the same point leave the state stopped.
				l_Phone.Do("gps 45.0 5.0", "wait 1.2", "gps 45.0 5.0", "wait 1.2");
				Assert.Contains("ETAT : ARRET", l_Phone.Screen);
				// A fix 0.01° further north is about 0.01 × 111195 ≈ 1112 m away; repeating it is
				// expected to switch to moving, then back to stopped once the position holds.
				l_Phone.Until("ETAT : DEPLACEMENT", 5, "gps 45.01 5.0");
				l_Phone.Until("ETAT : ARRET", 5, "gps 45.01 5.0");
				// The movement alert is off by default, so no 500 ms vibration is expected.
				Assert.DoesNotContain("vibrate 500 ms", l_Phone.Log);
			}
		}

		[Fact]
		public void CellChangeRaisesTheAlertScreensWhenAlertIsOn()
		{
			using(Phone l_Phone = new Phone().LogIn())
			{
				// Turns the movement alert on and sets the localisation period to 1 s.
				l_Phone.Do("tap BtnOptions", "tap ButtonParameters", "type EditParamLocPeriod 1", "tap ToggleParamMvtAlert", "tap BtnValid", "tap ButtonBack");
				// A CDMA cell, which has no LAC or CID, leaves the tracking running.
				l_Phone.Do("cdma 20801", "wait 1.5", "cell 20801 12 345", "wait 2.5");
				Assert.Contains("ETAT : ARRET", l_Phone.Screen);
				// A new CID on the same network is expected to bring up the start question with a
				// 500 ms vibration.
				l_Phone.Do("cell 20801 12 346");
				l_Phone.Until("== StartMvtActivity ==", 3);
				Assert.Contains("vibrate 500 ms", l_Phone.Log);
				l_Phone.Do("tap BtnStartMoveYes");
				// After yes, the end question is expected to follow by itself within 3 s.
				l_Phone.Until("== StopMvtActivity ==", 3);
			}
		}

		[Fact]
		public void AutomaticTransferFollowsItsPeriodInSeconds()
		{
			using(Phone l_Phone = new Phone().LogIn())
			{
				// Transfer period 1 s with automatic transfer on: 2.5 s later the archive must
				// already hold the initial record.
				l_Phone.Do("tap BtnOptions", "tap ButtonParameters", "type EditParamTransfertPeriod 1", "tap toggleParamTransfertAuto", "tap BtnValid", "wait 2.5");
				Assert.Contains("INIT;", File.ReadAllText(l_Phone.Server.ArchiveFile("marie")));
			}
		}

		[Fact]
		public void QuitClosesEveryScreenAndStopsTheService()
		{
			using(Phone l_Phone = new Phone().LogIn())
			{
				// After a restart, quitting from options is expected to close every screen, finish
				// the options screen and log that the service stopped.
				l_Phone.Restart();
				l_Phone.Do("tap BtnOptions", "tap ButtonQuit");
				Assert.Contains("(no screen)", l_Phone.Screen);
				Assert.Contains("finish OptionsActivity", l_Phone.Log);
				Assert.Contains("service LocalisationService stopped", l_Phone.Log);
			}
		}
	}
}
