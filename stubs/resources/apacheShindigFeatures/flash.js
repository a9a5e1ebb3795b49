// flash.js: stand-in, written for WidgetConverter, for Apache Shindig's gadget feature script of that name, which no registry serves.
// The converter puts the proxy of the movie's address in place of the placeholder (with Wookie adaptation).
gadgets.flash = gadgets.flash || {};
gadgets.flash.embedFlash = function (swfUrl, swfContainer, swfVersion, opt_params) {
    var url = swfUrl;
    __IG_Comp_proxy__
    var container = typeof swfContainer === "string" ? document.getElementById(swfContainer) : swfContainer;
    if (!container) {
        return false;
    }
    var params = opt_params || {};
    var embed = document.createElement("embed");
    embed.setAttribute("type", "application/x-shockwave-flash");
    embed.setAttribute("src", swfUrl);
    for (var name in params) {
        if (params.hasOwnProperty(name)) {
            embed.setAttribute(name, params[name]);
        }
    }
    container.innerHTML = "";
    container.appendChild(embed);
    return true;
};
