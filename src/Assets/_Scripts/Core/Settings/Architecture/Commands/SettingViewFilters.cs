/*
 * Three settings-view filter values, implicitly numbered 0 to 2 in order.
 */
namespace Evrivik.RCTM.Views {
    public enum SettingViewFilters {
        General,
        Tech,
        Languages
    }
}
