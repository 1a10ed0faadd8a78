using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace AvatarBanker
{
    [System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCode]
    internal class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new ResourceManager("AvatarBanker.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        static string Get(string key)
        {
            return ResourceManager.GetString(key, resourceCulture);
        }

        internal static string Accept { get { return Get("Accept"); } }
        internal static string AcceptChanges { get { return Get("AcceptChanges"); } }
        internal static string AdjustScreen { get { return Get("AdjustScreen"); } }
        internal static string AIActive { get { return Get("AIActive"); } }
        internal static string AIInactive { get { return Get("AIInactive"); } }
        internal static string Back { get { return Get("Back"); } }
        internal static string Begin { get { return Get("Begin"); } }
        internal static string Buy { get { return Get("Buy"); } }
        internal static string Cancel { get { return Get("Cancel"); } }
        internal static string CancelChanges { get { return Get("CancelChanges"); } }
        internal static string CannotSendMessage { get { return Get("CannotSendMessage"); } }
        internal static string ConfirmEndSession { get { return Get("ConfirmEndSession"); } }
        internal static string ConfirmExit { get { return Get("ConfirmExit"); } }
        internal static string ConfirmForceStartGame { get { return Get("ConfirmForceStartGame"); } }
        internal static string ConfirmLeaveSession { get { return Get("ConfirmLeaveSession"); } }
        internal static string ConfirmMarketplace { get { return Get("ConfirmMarketplace"); } }
        internal static string ConfirmQuitGame { get { return Get("ConfirmQuitGame"); } }
        internal static string Continue { get { return Get("Continue"); } }
        internal static string CoolStuff { get { return Get("CoolStuff"); } }
        internal static string CreateSession { get { return Get("CreateSession"); } }
        internal static string Credits { get { return Get("Credits"); } }
        internal static string ErrorTrialMode { get { return Get("ErrorTrialMode"); } }
        internal static string ErrorUnknown { get { return Get("ErrorUnknown"); } }
        internal static string Exit { get { return Get("Exit"); } }
        internal static string ExtraLong { get { return Get("ExtraLong"); } }
        internal static string GameLength { get { return Get("GameLength"); } }
        internal static string GameName { get { return Get("GameName"); } }
        internal static string GameTagLine { get { return Get("GameTagLine"); } }
        internal static string GameTitle { get { return Get("GameTitle"); } }
        internal static string Help { get { return Get("Help"); } }
        internal static string Loading { get { return Get("Loading"); } }
        internal static string LongGame { get { return Get("LongGame"); } }
        internal static string MainMenu { get { return Get("MainMenu"); } }
        internal static string MediumGame { get { return Get("MediumGame"); } }
        internal static string MoreFromBRARITOR { get { return Get("MoreFromBRARITOR"); } }
        internal static string MusicVolume { get { return Get("MusicVolume"); } }
        internal static string Next { get { return Get("Next"); } }
        internal static string No { get { return Get("No"); } }
        internal static string NotAllPlayersReady { get { return Get("NotAllPlayersReady"); } }
        internal static string NotAvailableInTrial { get { return Get("NotAvailableInTrial"); } }
        internal static string NotAvailableInTrial1 { get { return Get("NotAvailableInTrial1"); } }
        internal static string NotLoggedInToLive { get { return Get("NotLoggedInToLive"); } }
        internal static string NotLoggedInToLiveMessage { get { return Get("NotLoggedInToLiveMessage"); } }
        internal static string NotReady { get { return Get("NotReady"); } }
        internal static string Ok { get { return Get("Ok"); } }
        internal static string Options { get { return Get("Options"); } }
        internal static string PageDown { get { return Get("PageDown"); } }
        internal static string PageUp { get { return Get("PageUp"); } }
        internal static string Paused { get { return Get("Paused"); } }
        internal static string Play { get { return Get("Play"); } }
        internal static string PressStartToContinue { get { return Get("PressStartToContinue"); } }
        internal static string PressToContinue { get { return Get("PressToContinue"); } }
        internal static string PressToJoin { get { return Get("PressToJoin"); } }
        internal static string QuitGame { get { return Get("QuitGame"); } }
        internal static string Ready { get { return Get("Ready"); } }
        internal static string Reset { get { return Get("Reset"); } }
        internal static string ResumeGame { get { return Get("ResumeGame"); } }
        internal static string SetScreenBounds { get { return Get("SetScreenBounds"); } }
        internal static string SFXVolume { get { return Get("SFXVolume"); } }
        internal static string ShortGame { get { return Get("ShortGame"); } }
        internal static string SinglePlayer { get { return Get("SinglePlayer"); } }
        internal static string TellAFriend { get { return Get("TellAFriend"); } }
        internal static string TellAFriendMessage { get { return Get("TellAFriendMessage"); } }
        internal static string Yes { get { return Get("Yes"); } }
    }
}
