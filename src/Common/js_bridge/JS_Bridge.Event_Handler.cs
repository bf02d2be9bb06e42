/*
 * Declares the callback signature for reporting a changed language string.
 */
namespace Common.js_bridge {
    public delegate void JS_Bridge_Language_Changed(string language);
}
