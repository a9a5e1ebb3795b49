/*
 * Checks RequestForm's two outcomes by showing it modally while Dialogs answers it. Typing 420 and
 * OK gives that text with abord false; closing the multiline form without OK leaves abord true.
 */
using Galnodex.Colorado;
using Xunit;

namespace WidgetConverter.Tests
{
    public class FormsTests
    {
        [Fact]
        public void RequestFormGivesTheTypedTextAfterOkAndAbordWhenClosed()
        {
            RequestForm typed = new RequestForm("Please enter the width.", string.Empty, "300");
            using (new Dialogs((text, value) => "420"))
            {
                typed.ShowDialog();
            }
            Assert.False(typed.abord);
            Assert.Equal("420", typed.returnvalue);

            RequestForm closed = new RequestForm("Please check this line.", "main.js", "widget.show();\n", true);
            // Returning null makes Dialogs close the form instead of clicking OK.
            using (new Dialogs((text, value) => null))
            {
                closed.ShowDialog();
            }
            Assert.True(closed.abord);
        }
    }
}
