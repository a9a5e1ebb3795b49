// skins.js: stand-in, written for WidgetConverter, for Apache Shindig's gadget feature script of that name, which no registry serves.
// The skin's colours come from the configuration (shindigConfigurationData.js).
gadgets.skins = gadgets.skins || {};
gadgets.skins.Property = { BG_COLOR: "BG_COLOR", FONT_COLOR: "FONT_COLOR", ANCHOR_COLOR: "ANCHOR_COLOR" };
gadgets.skins.getProperty = function (propertyKey) {
    var properties = gadgets.config.get("skins").properties || {};
    return properties[propertyKey] || "";
};
