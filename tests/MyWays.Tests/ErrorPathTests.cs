/*
 * Drives the registration, login, transfer and parameter screens through their refusal and failure
 * paths on a Phone. Its web service can be stopped mid-test to turn answers into connection
 * errors. Each step is a console command, and the checks read the rendered screen text, so
 * expected strings must match the app's labels exactly. In the registration test each edit fixes
 * one field and exposes the next rule, which fixes the order in which messages are expected.
 */
using System;
using MyWays.Android;
using Xunit;

namespace MyWays.Tests
{
	/// <summary>
	/// The refusals and failures the jobs rest on.
	/// </summary>
	public class ErrorPathTests
	{
		[Fact]
		public void RegistrationRefusesEachInvalidEntry()
		{
			// Leaving the using block disposes the Phone, which shuts the device and the server
			// down.
			using(Phone l_Phone = new Phone())
			{
				// The account is created straight on the web service so the duplicate-login
				// refusal can be reached later.
				l_Phone.Register("marie", "secret");
				// The wait lets the first-run screen give way before the register button is
				// tapped.
				l_Phone.Do("wait 5.5", "tap BtnRegister");
				// Applies one field edit, taps validate, and expects that message on the error
				// line while the registration screen stays open.
				Action<string, string> l_Refused = (i_Field, i_Text) =>
				{
					l_Phone.Do(i_Field, "tap BTN_VALID");
					string l_Screen = l_Phone.Screen;
					Assert.Contains("TXT_ERROR [TextView] " + i_Text + " / Veuillez réessayer", l_Screen);
					Assert.Contains("== RegistrationActivity ==", l_Screen);
				};
				// A blank login is refused first; each following line corrects the previous field
				// and uncovers the next rule.
				l_Refused("type INP_LOGIN  ", "Saisie Invalide / Le Login ne doit pas être vide");
				l_Refused("type INP_LOGIN marie", "Saisie Invalide / Le mot de passe ne doit pas être vide");
				l_Refused("type INP_PASSWORD secret", "Saisie Invalide / L'adresse mail doit être renseignée");
				l_Refused("type INP_MAIL marie.example.org", "Saisie Invalide / L'adresse mail est incorrecte");
				l_Refused("type INP_MAIL marie@example.org", "Saisie Invalide / L'année de naissance doit être renseignée");
				// 1850 is typed before the confirmation, so the password mismatch is reported
				// first and the out-of-range year only once the passwords agree.
				l_Refused("type INP_BIRTHYEAR 1850", "Saisie Invalide / Le mot de passe n'est pas identique à la confirmation");
				l_Refused("type INP_CONFIRMPASS secret", "Saisie Invalide / Année de naissance incorrecte");
				// With every field valid, the refusal comes from the server, because this login
				// was registered above.
				l_Refused("type INP_BIRTHYEAR 1985", "Ce login est déjà utilisé");
				// With the service stopped, the next submission ends in a connection error instead
				// of a server answer.
				l_Phone.Server.Stop();
				l_Refused("type INP_LOGIN jeanne", "Erreur Connexion");
			}
		}

		[Fact]
		public void BirthYearIsTidiedOnLeavingTheField()
		{
			// Worked cases: '5' gives 2005 and '85' gives 1985; 1899, next year, a negative number
			// and non-numeric text each give -1.
			Assert.Equal(2005, RegistrationActivity.CheckDate("5"));
			Assert.Equal(1985, RegistrationActivity.CheckDate("85"));
			Assert.Equal(1990, RegistrationActivity.CheckDate("1990"));
			Assert.Equal(-1, RegistrationActivity.CheckDate("1899"));
			Assert.Equal(-1, RegistrationActivity.CheckDate((DateTime.Now.Year + 1).ToString()));
			Assert.Equal(-1, RegistrationActivity.CheckDate("-4"));
			Assert.Equal(-1, RegistrationActivity.CheckDate("deux"));
			using(Phone l_Phone = new Phone())
			{
				// Leaving the field with enter is expected to replace 7 with 2007 on screen.
				l_Phone.Do("wait 5.5", "tap BtnRegister", "type INP_BIRTHYEAR 7", "enter INP_BIRTHYEAR");
				Assert.Contains("INP_BIRTHYEAR [EditText] 2007", l_Phone.Screen);
				// Typing in another field is also enough to tidy the year, turning 64 into 1964.
				l_Phone.Do("type INP_BIRTHYEAR 64", "type INP_MAIL a@b.fr");
				Assert.Contains("INP_BIRTHYEAR [EditText] 1964", l_Phone.Screen);
			}
		}

		[Fact]
		public void LoginShowsTheServerRefusalOrTheConnectionError()
		{
			using(Phone l_Phone = new Phone())
			{
				l_Phone.Register("marie", "secret");
				// A wrong password and an unknown login get distinct server messages on the error
				// line.
				l_Phone.Do("wait 5.5", "tap BtnConnect", "type InpLogin marie", "type InpPassword faux", "tap BtnValid");
				Assert.Contains("TxtAuthError [TextView] Mot de passe incorrect / Veuillez réessayer", l_Phone.Screen);
				l_Phone.Do("type InpLogin pierre", "tap BtnValid");
				Assert.Contains("TxtAuthError [TextView] Login inconnu / Veuillez réessayer", l_Phone.Screen);
				// With the service down, correct credentials still leave the login screen open
				// with the connection error.
				l_Phone.Server.Stop();
				l_Phone.Do("type InpLogin marie", "type InpPassword secret", "tap BtnValid");
				string l_Screen = l_Phone.Screen;
				Assert.Contains("== LoginActivity ==", l_Screen);
				Assert.Contains("TxtAuthError [TextView] Erreur Connexion / Veuillez réessayer", l_Screen);
			}
		}

		[Fact]
		public void FailedTransferStaysOpenInRedAndCountsEachTry()
		{
			// LogIn returns the same Phone, now at the stopped main menu, so the using block still
			// disposes it.
			using(Phone l_Phone = new Phone().LogIn())
			{
				l_Phone.Server.Stop();
				l_Phone.Do("tap BtnOptions", "tap ButtonTransfert", "tap BtnConfirmationYes");
				string l_Screen = l_Phone.Screen;
				// The failed transfer keeps its own screen, retitled in red and offering a retry,
				// with no separate dialog.
				Assert.Contains("TxtTransfertTitle [TextView] ECHEC TRANSFERT (color #FF0000)", l_Screen);
				Assert.Contains("TxtConfirmation [TextView] Voulez vous essayer à nouveau ?", l_Screen);
				Assert.DoesNotContain("dialog:", l_Screen);
				// One retry and then a refusal makes two tries, which the about screen reports
				// with a failed status and no success date.
				l_Phone.Do("tap BtnConfirmationYes", "tap BtnTransfertNo", "tap BtnOptions", "tap ButtonAbout");
				l_Screen = l_Phone.Screen;
				Assert.Contains("TxtAboutValueLastTransfertStatus [TextView] ECHEC", l_Screen);
				Assert.Contains("TxtAboutValueTransfertRetry [TextView] 2", l_Screen);
				Assert.Contains("TxtAboutValueLastSuccessTransfertDate [TextView] NaN", l_Screen);
			}
		}

		[Fact]
		public void FailedTransferIsRetriedAtTheRetryPeriodUpToTheRetryCount()
		{
			using(Phone l_Phone = new Phone().LogIn())
			{
				l_Phone.Server.Stop();
				// With retry period 1 and retry count 2, the 3.5 s wait after the declined manual
				// try leaves room for the automatic retries: 1 + 2 = 3 tries.
				l_Phone.Do("tap BtnOptions", "tap ButtonParameters", "type EditParamRetryPeriod 1", "type EditParamNbRetry 2", "tap BtnValid",
					"tap ButtonTransfert", "tap BtnConfirmationYes", "tap BtnTransfertNo", "wait 3.5", "tap BtnOptions", "tap ButtonAbout");
				Assert.Contains("TxtAboutValueTransfertRetry [TextView] 3", l_Phone.Screen);
				// Waiting longer leaves the count at 3, so no retries are expected past the retry
				// count.
				l_Phone.Do("tap BtnAboutBack", "wait 1.5", "tap ButtonAbout");
				Assert.Contains("TxtAboutValueTransfertRetry [TextView] 3", l_Phone.Screen);
			}
		}

		[Fact]
		public void BlankOrNonNumericParametersLeaveTheValuesUnchanged()
		{
			using(Phone l_Phone = new Phone().LogIn())
			{
				// Blank, non-numeric, zero and oversized entries; 9999999999 is beyond
				// Int32.MaxValue. Reopening the screen is then expected to show 60, 2, 1 and 300.
				l_Phone.Do("tap BtnOptions", "tap ButtonParameters", "type EditParamLocPeriod", "type EditParamNbRetry deux",
					"type EditParamStopSpeedThresold 0", "type EditParamRetryPeriod 9999999999", "tap BtnValid", "tap ButtonParameters");
				string l_Screen = l_Phone.Screen;
				Assert.Contains("EditParamLocPeriod [EditText] 60", l_Screen);
				Assert.Contains("EditParamNbRetry [EditText] 2", l_Screen);
				Assert.Contains("EditParamStopSpeedThresold [EditText] 1", l_Screen);
				Assert.Contains("EditParamRetryPeriod [EditText] 300", l_Screen);
			}
		}
	}
}
