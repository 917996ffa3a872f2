// Stands in for the public API contracts (REX.API) through which the host calls into an extension.
using System.Collections.Generic;

namespace REX.API
{
    public class REXElementData
    {
    }

    public interface IAutomation
    {
        List<string> Execute(List<object> Element, string Template, bool Progress);
        List<string> Execute(object Element, string Template);
    }

    public interface IReinforcement
    {
    }

    public interface IExtensionAPI
    {
        IAutomation Automation { get; }
        IReinforcement Reinforcement { get; }
    }
}
