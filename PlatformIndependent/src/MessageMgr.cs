/*
 * Handles two jobs for the game state: it writes per-language text overrides into LocalizationMgr,
 * and it shows the user's pending messages one at a time. The message coroutine runs on
 * GWGameState and opens a dialog for each message. It waits until OnCSMessageClosed marks the
 * current message as shown, then loads "MessagesRead" behind a loading screen and clears IsBusy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MessageMgr
{
    public LocEntryOverride[] Localization;
    // ReSharper disable once InconsistentNaming
    private static bool _IsBusy = false;

    public CSMessage CurrentCSMessage { get; private set; }

    public bool IsBusy
    {
        get { return _IsBusy; }
        private set { _IsBusy = value; }
    }

    /// <summary>
    /// Localization must be set before this is called. When the current language's field is null or
    /// empty, GetText returns null, and that null is passed on as it is.
    /// </summary>
    public void ApplyLocalization()
    {
        foreach (var entry in Localization)
        {
            LocalizationMgr.Inst.AddOrUpdateEntry(entry.Id, entry.GetText(LocalizationMgr.Inst.Language));
        }
    }

    public Coroutine ApplyCSMessages()
    {
        return GWGameState.Inst.StartCoroutine(OnApplyCSMessages());
    }

    IEnumerator OnApplyCSMessages()
    {
        // With no messages, this exits at once, without setting IsBusy or loading "MessagesRead".
        if (GWGameState.Inst.UserData.Messages == null || GWGameState.Inst.UserData.Messages.Length == 0)
        {
            yield break;
        }

        var waitFor = new WaitForSeconds(0.25f);
        this.IsBusy = true;

        foreach (CSMessage message in GWGameState.Inst.UserData.Messages)
        {
            this.CurrentCSMessage = message;
            // After the dialog's result is yielded, the loop below polls HasBeenShown each frame.
            // The next message starts only after the close callback has fired for this one.
            yield return MessageDialog.ShowMessage(message.Title, message.Message, "[OK]", null, OnCSMessageClosed);

            while (!this.CurrentCSMessage.HasBeenShown)
            {
                if (!this.IsBusy)
                {
                    this.IsBusy = true;
                }

                yield return HelperFunctions.waitForEndOfFrame;
            }

            // Puts a 0.25-second gap after each dialog, including the last one.
            yield return waitFor;
        }

        // Runs once, after every message has been closed, and IsBusy stays true until this load
        // completes.
        yield return GWMenuSuperSystem.Inst.DoWithLoadingScreen(GWSimpleLoader.Load("MessagesRead"));

        this.IsBusy = false;
    }

    /// <summary>
    /// The dialog result is ignored, so any way of closing the dialog counts as shown.
    /// </summary>
    public void OnCSMessageClosed(int results)
    {
        this.CurrentCSMessage.HasBeenShown = true;
    }

    public class CSMessage
    {
        public string Title;
        public string Message;
        public bool HasBeenShown { get; set; }
    }
    
    public class LocEntryOverride
    {
        public string Id;
        public string en;
        public string fr;
        public string it;
        public string de;
        public string es;
        public string ru;
        public string zh;
        public string ja;
        public string ko;

        /// <summary>
        /// English and any language without its own case use en. A null or empty translation yields
        /// null rather than falling back. For example, German with de set to "" returns null even
        /// when en has text.
        /// </summary>
        public string GetText(LocalizationMgr.Languages language)
        {
            string translation = null;
            switch(language)
            {
                case LocalizationMgr.Languages.French:
                    translation = fr;
                    break;
                case LocalizationMgr.Languages.Italian:
                    translation = it;
                    break;
                case LocalizationMgr.Languages.German:
                    translation = de;
                    break;
                case LocalizationMgr.Languages.Spanish:
                    translation = es;
                    break;
                case LocalizationMgr.Languages.Russian:
                    translation = ru;
                    break;
                case LocalizationMgr.Languages.Chinese:
                    translation = zh;
                    break;
                case LocalizationMgr.Languages.Japanese:
                    translation = ja;
                    break;
                case LocalizationMgr.Languages.Korean:
                    translation = ko;
                    break;
                case LocalizationMgr.Languages.English:
                default:
                    translation = en;
                    break;
            }

            if (string.IsNullOrEmpty(translation))
            {
                return null;
            }

            return translation;
        }
    }
}
