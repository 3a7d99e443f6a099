/*
 * Three entity color parts, numbered from Main as 0 to Detail as 2.
 */
namespace Evrivik.RCTM.Views {
    public enum EntityColorParts {
        Main,
        Secondary,
        Detail
    }
}
