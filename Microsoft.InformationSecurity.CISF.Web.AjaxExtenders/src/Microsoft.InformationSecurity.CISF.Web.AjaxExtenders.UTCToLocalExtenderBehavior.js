// Client behaviour of UTCToLocalExtenderControl: rewrites the UTC time its element shows
// (yyyy-MM-ddTHH:mm:ss, as the "s" format writes it) as the browser's local time, in the
// DateTimeFormatString format.
Type.registerNamespace("Microsoft.InformationSecurity.CISF.Web.AjaxExtenders");

Microsoft.InformationSecurity.CISF.Web.AjaxExtenders.UTCToLocalExtenderBehavior = function(element) {
    Microsoft.InformationSecurity.CISF.Web.AjaxExtenders.UTCToLocalExtenderBehavior.initializeBase(this, [element]);
    this._DateTimeFormatString = "g";
};

Microsoft.InformationSecurity.CISF.Web.AjaxExtenders.UTCToLocalExtenderBehavior.prototype = {
    initialize: function() {
        Microsoft.InformationSecurity.CISF.Web.AjaxExtenders.UTCToLocalExtenderBehavior.callBaseMethod(this, "initialize");
        var element = this.get_element();
        var utc = new Date(element.innerHTML.replace(/^\s+|\s+$/g, "") + "Z");
        if (!isNaN(utc.getTime())) {
            // "g" and "G" (date with short or long time) are .NET formats that the client
            // library doesn't expand.
            var format = this._DateTimeFormatString, dtf = Sys.CultureInfo.CurrentCulture.dateTimeFormat;
            if (format === "g" || format === "G") {
                format = dtf.ShortDatePattern + " " + (format === "g" ? dtf.ShortTimePattern : dtf.LongTimePattern);
            }
            element.innerHTML = utc.localeFormat(format);
        }
    },

    get_DateTimeFormatString: function() {
        return this._DateTimeFormatString;
    },

    set_DateTimeFormatString: function(value) {
        this._DateTimeFormatString = value;
    }
};

Microsoft.InformationSecurity.CISF.Web.AjaxExtenders.UTCToLocalExtenderBehavior.registerClass(
    "Microsoft.InformationSecurity.CISF.Web.AjaxExtenders.UTCToLocalExtenderBehavior", Sys.UI.Behavior);

if (typeof(Sys) !== "undefined") Sys.Application.notifyScriptLoaded();
