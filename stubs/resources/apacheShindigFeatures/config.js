// config.js: stand-in, written for WidgetConverter, for Apache Shindig's gadget feature script of that name, which no registry serves.
gadgets.config = (function () {
    var configuration = {};
    return {
        init: function (config) {
            for (var name in config) {
                if (config.hasOwnProperty(name)) {
                    configuration[name] = config[name];
                }
            }
        },
        get: function (opt_name) {
            return opt_name ? (configuration[opt_name] || {}) : configuration;
        }
    };
})();
