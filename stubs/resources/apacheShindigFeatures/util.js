// util.js: stand-in, written for WidgetConverter, for Apache Shindig's gadget feature script of that name, which no registry serves.
// The converter puts the gadget's features in place of the placeholder, as features['name']=params;
gadgets.util = gadgets.util || {};
(function () {
    var features = {};
    __IG_Comp_features__
    var onLoadHandlers = [];
    gadgets.util.hasFeature = function (name) {
        return features.hasOwnProperty(name);
    };
    gadgets.util.getFeatureParameters = function (name) {
        return features.hasOwnProperty(name) ? features[name] : null;
    };
    gadgets.util.registerOnLoadHandler = function (callback) {
        onLoadHandlers.push(callback);
    };
    gadgets.util.runOnLoadHandlers = function () {
        for (var i = 0; i < onLoadHandlers.length; i++) {
            onLoadHandlers[i]();
        }
    };
})();
