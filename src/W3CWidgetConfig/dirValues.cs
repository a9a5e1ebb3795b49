/*
 * Text direction values for the dir attribute; undef is the default that description uses when no
 * direction is given.
 */
namespace Galnodex.Colorado.W3CWidgetConfig
{
    enum dirValues
    {
        ltr,
        rtl,
        lro,
        rlo,
        undef
    }
}
