using Autodesk.Revit.UI;
using Xunit;

namespace BelveTro.Tests
{
    public class StartTests
    {
        [Fact]
        public void Cancel_GivesCancelled()
        {
            TestHost host = new TestHost();
            string caption = null;

            Result result = host.Execute(new UiScript()
                .On(UiScript.IsMainForm, f => { caption = f.Text; UiScript.Click(f, "Cancel"); }));

            Assert.Equal(Result.Cancelled, result);
            Assert.Equal("Clean Project from REX Data", caption);
        }
    }
}
