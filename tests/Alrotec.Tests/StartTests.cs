using System.Linq;
using Xunit;

public class StartTests
{
    [Fact]
    public void NewProjectHasItsFirstPageThePluginsAndTheSettings()
    {
        Designer.NewProject();

        Assert.Equal("Page_1", Assert.Single(WidgetPage.allPages).GetAttrib(XmlAttrib.nameKey.key));
        Assert.True(WidgetPage.allPages[0].boundObject.activeSelf);
        Assert.Contains(AlrotecXmlNode.allNodes, n => n.nodeName == AlrotecXmlNode.marqueePluginNodeName);
        Assert.Contains(AlrotecXmlNode.allNodes, n => n.nodeName == AlrotecXmlNode.settingsNodeName);
    }
}
