using Xunit;

namespace WFTest.Tests
{
    public class Form1Tests
    {
        [Fact]
        public void ShowsTheTextItIsGiven()
        {
            using (Form1 form = new Form1("reply"))
            {
                Assert.Equal("reply", form.Controls[0].Text);
            }
        }
    }
}
