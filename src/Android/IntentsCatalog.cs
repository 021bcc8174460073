/*
 * Declares two public string constants, both prefixed with "MyWays.", so separate parts of the app
 * can share identical action names.
 */
namespace MyWays.Android
{
    //=============================================================================================================================
    //>
    //> Intents Catalog
    //>
    //=============================================================================================================================

    public static class IntentsCatalog
    {
        public const string ACTION_QUIT = "MyWays.ACTION_QUIT";

        public const string ACTION_MAIN_REFRESH = "MyWays.ACTION_MAIN_REFRESH";
    }

}
