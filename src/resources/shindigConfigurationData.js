/* shindigConfigurationData.js: the members of the object that every view page of a converted
   iGoogle gadget passes to gadgets.config.init; the gadget-API scripts read them with gadgets.config.get. */
"skins": {
    "properties": {
        "BG_COLOR": "#FFFFFF",
        "FONT_COLOR": "#000000",
        "ANCHOR_COLOR": "#0000CC"
    }
}
