/*
 * Contract for views that set up the settings button panel by control type.
 */
using SydeLio.Controls;

namespace SydeLio.Views
{
    public interface ISettingActionButtons
    {
        void SetPageActions(SettingControlButtonPanel.SettingControlType type);
    }
}
