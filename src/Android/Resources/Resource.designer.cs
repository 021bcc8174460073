#pragma warning disable 1591
// Resource ids of the app, as Xamarin generates them from Resources/.

namespace MyWays.Android
{
	public partial class Resource
	{
		public partial class Drawable
		{
			public const int icon = 2130837504;
		}

		public partial class Id
		{
			public const int BlocInfosActivity = 2131099648;
			public const int BlocInfosCidState = 2131099649;
			public const int BlocInfosDuration = 2131099650;
			public const int BlocInfosGpsState = 2131099651;
			public const int BlocInfosLastSucessfullTransfert = 2131099652;
			public const int BlocInfosMode = 2131099653;
			public const int BlocInfosStartTime = 2131099654;
			public const int BTN_CANCEL = 2131099655;
			public const int BTN_VALID = 2131099656;
			public const int BtnAboutBack = 2131099657;
			public const int BtnBack = 2131099658;
			public const int BtnCancel = 2131099659;
			public const int BtnChangeToMvt = 2131099660;
			public const int BtnChangeToStop = 2131099661;
			public const int BtnConfirmationYes = 2131099662;
			public const int BtnConnect = 2131099663;
			public const int BtnFillActivity = 2131099664;
			public const int BtnFillMode = 2131099665;
			public const int BtnInfosBack = 2131099666;
			public const int BtnOptions = 2131099667;
			public const int BtnReadActivity = 2131099668;
			public const int BtnReadMvt = 2131099669;
			public const int BtnRegister = 2131099670;
			public const int BtnStartMoveNo = 2131099671;
			public const int BtnStartMoveYes = 2131099672;
			public const int BtnStopMoveAgain = 2131099673;
			public const int BtnStopMoveArrived = 2131099674;
			public const int BtnStopMoveChgMode = 2131099675;
			public const int BtnStopMoveWaitingCorresp = 2131099676;
			public const int BtnTransfertNo = 2131099677;
			public const int BtnValid = 2131099678;
			public const int ButtonAbout = 2131099679;
			public const int ButtonAccount = 2131099680;
			public const int ButtonBack = 2131099681;
			public const int ButtonParameters = 2131099682;
			public const int ButtonQuit = 2131099683;
			public const int ButtonTransfert = 2131099684;
			public const int EditParamLocPeriod = 2131099685;
			public const int EditParamMvtDephThresold = 2131099686;
			public const int EditParamNbRetry = 2131099687;
			public const int EditParamRetryPeriod = 2131099688;
			public const int EditParamStopSpeedThresold = 2131099689;
			public const int EditParamTransfertPeriod = 2131099690;
			public const int INP_BIRTHYEAR = 2131099691;
			public const int INP_CONFIRMPASS = 2131099692;
			public const int INP_LOGIN = 2131099693;
			public const int INP_MAIL = 2131099694;
			public const int INP_PASSWORD = 2131099695;
			public const int InpLogin = 2131099696;
			public const int InpPassword = 2131099697;
			public const int ListMotifs = 2131099698;
			public const int listViewMotifs = 2131099699;
			public const int LstModes = 2131099700;
			public const int SiteLbl = 2131099701;
			public const int TextHeader = 2131099702;
			public const int textViewTitle = 2131099703;
			public const int ToggleParamMvtAlert = 2131099704;
			public const int toggleParamTransfertAuto = 2131099705;
			public const int ToggleRecording = 2131099706;
			public const int TXT_ERROR = 2131099707;
			public const int TXT_LNK_PAVE = 2131099708;
			public const int TxtAboutTitleCID = 2131099709;
			public const int TxtAboutTitleLAC = 2131099710;
			public const int TxtAboutTitleLastCIDLoc = 2131099711;
			public const int TxtAboutTitleLastGPSLoc = 2131099712;
			public const int TxtAboutTitleLastRecordCID = 2131099713;
			public const int TxtAboutTitleLastRecordDate = 2131099714;
			public const int TxtAboutTitleLastRecordLAC = 2131099715;
			public const int TxtAboutTitleLastRecordLatitude = 2131099716;
			public const int TxtAboutTitleLastRecordLongitude = 2131099717;
			public const int TxtAboutTitleLastSuccessTransfertDate = 2131099718;
			public const int TxtAboutTitleLastTransfertDate = 2131099719;
			public const int TxtAboutTitleLastTransfertStatus = 2131099720;
			public const int TxtAboutTitleLatitude = 2131099721;
			public const int TxtAboutTitleLongitude = 2131099722;
			public const int TxtAboutTitleMCC = 2131099723;
			public const int TxtAboutTitleMNC = 2131099724;
			public const int TxtAboutTitleTransfertRetry = 2131099725;
			public const int TxtAboutValueCID = 2131099726;
			public const int TxtAboutValueLAC = 2131099727;
			public const int TxtAboutValueLastCIDLoc = 2131099728;
			public const int TxtAboutValueLastGPSLoc = 2131099729;
			public const int TxtAboutValueLastRecordCID = 2131099730;
			public const int TxtAboutValueLastRecordDate = 2131099731;
			public const int TxtAboutValueLastRecordLAC = 2131099732;
			public const int TxtAboutValueLastRecordLatitude = 2131099733;
			public const int TxtAboutValueLastRecordLongitude = 2131099734;
			public const int TxtAboutValueLastSuccessTransfertDate = 2131099735;
			public const int TxtAboutValueLastTransfertDate = 2131099736;
			public const int TxtAboutValueLastTransfertStatus = 2131099737;
			public const int TxtAboutValueLatitude = 2131099738;
			public const int TxtAboutValueLongitude = 2131099739;
			public const int TxtAboutValueMCC = 2131099740;
			public const int TxtAboutValueMNC = 2131099741;
			public const int TxtAboutValueTransfertRetry = 2131099742;
			public const int TxtAboutValueVersion = 2131099743;
			public const int TxtAuthError = 2131099744;
			public const int TxtConfirmation = 2131099745;
			public const int TxtInfosActivity = 2131099746;
			public const int TxtInfosCidState = 2131099747;
			public const int TxtInfosDuration = 2131099748;
			public const int TxtInfosGpsState = 2131099749;
			public const int TxtInfosLastSucessfullTransfert = 2131099750;
			public const int TxtInfosMode = 2131099751;
			public const int TxtInfosStartTime = 2131099752;
			public const int TxtInfosTitle = 2131099753;
			public const int TxtMainStatus = 2131099754;
			public const int txtParamLogin = 2131099755;
			public const int TxtStatusInfos = 2131099756;
			public const int TxtTransfertTitle = 2131099757;
		}

		public partial class Layout
		{
			public const int AboutPage = 2130903040;
			public const int DisclaimerMessage = 2130903041;
			public const int Infos = 2130903042;
			public const int Login = 2130903043;
			public const int MainMenu = 2130903044;
			public const int Options = 2130903045;
			public const int Parameters = 2130903046;
			public const int Registration = 2130903047;
			public const int RegistrationDisclaimer = 2130903048;
			public const int SelectLogOrRegister = 2130903049;
			public const int SelectModes = 2130903050;
			public const int SelectMotif = 2130903051;
			public const int SelectOrigin = 2130903052;
			public const int StartMvt = 2130903053;
			public const int StopMvt = 2130903054;
			public const int Transfert = 2130903055;
		}
	}
}
#pragma warning restore 1591
