/*
 * Exposes element parameter storage as IREXStorage<Element>, creating one REXStorage on first
 * access and returning that same instance afterwards.
 */
using Autodesk.Revit.DB;
using REX.Common.Revit.Storage;

namespace REX.Common.Revit.Parameters
{
    public class REXParametersProxy
    {
        REXStorage storage;
        public IREXStorage<Element> Parameters
        {
            get
            {
                if (storage == null)
                {
                    storage = new REXStorage();
                }
                return storage;
            }

        }

    }
}
