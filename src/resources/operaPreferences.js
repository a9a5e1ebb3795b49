// operaPreferences.js, copied by WidgetConverter into every converted Opera widget:
// the Opera preference functions, kept in the W3C preferences storage of the widget object.
widget.preferenceForKey = function (key) {
    return this.preferences.getItem(key);
};
widget.setPreferenceForKey = function (value, key) {
    if (value === null) {
        this.preferences.removeItem(key);
    } else {
        this.preferences.setItem(key, value);
    }
};
