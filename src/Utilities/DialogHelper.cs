/*
 * Static shortcuts to the host's UI dialog manager, which is fetched from GlobalVars.Client on
 * first use and cached. If the manager is null, confirmations return false and the message methods
 * do nothing.
 */
using DXP;
using System.Windows.Forms;

namespace CMPTEditor.Utilities
{
    internal static class DialogHelper
    {
        private static IUIDialogManager dialogManager = null;

        /// <summary>
        /// A null manager is not cached, so the next call tries to fetch it again.
        /// </summary>
        private static IUIDialogManager DialogManager => dialogManager ??
            (dialogManager = IClientAPI_InterfaceHelper.GetUIDialogManager(IClientHelper.GetClientAPI(GlobalVars.Client)));

        /// <summary>
        /// Callers pass title then message, while the manager receives message then title.
        /// </summary>
        public static bool ConfirmOkCancel(string title, string message) => DialogManager?.ConfirmOKCancel(message, title) ?? false;

        /// <summary>
        /// Returns whatever ConfirmNoYes reports, or false when there is no manager.
        /// </summary>
        public static bool ConfirmYesNo(string title, string message) => DialogManager?.ConfirmNoYes(message, title) ?? false;

        internal static void ShowError(string message) => DialogManager?.ShowError(message, "Error");

        internal static void ShowWarning(string message) => DialogManager?.ShowWarning(message, "Warning");

        internal static void ShowInfo(string message) => DialogManager?.ShowInfo(message, "Info");
    }
}
