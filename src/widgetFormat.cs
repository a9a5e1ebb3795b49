/*
 * Source widget formats that detectWidgetFormat reports; unvalid makes ConvertPrepare throw
 * instead of converting.
 */
namespace Galnodex.Colorado
{
    enum widgetFormat
    {
        opera,
        igoogle,
        uwa,
        unvalid
    }
}
