using System.IO;
using System.Windows.Forms;
using System.Runtime.Serialization;
using Autodesk.REX.Framework;
using REX.Common;

namespace REX.BelveTro
{
    // RS2014  REX_CS - Extension_Data_Class (Classe de dados do item na memória do Revit)
    internal partial class Data : REXData
    {
        // RS2014  REX_CS - DataSerializable_File
        internal DataSerializable DataSerializableRef;

        public Data(REXExtension Ext) : base(Ext)
        {
            // Version written with the data; OnLoad branches on VersionLoaded, so raising this
            // needs a matching case there.
            VersionCurrent = 1;

            // Created here so a save right after construction has an object to serialize; a load
            // later replaces it.
            DataSerializableRef = new DataSerializable();

            // The host application of the extension that owns the data, for VersionNumber and VersionBuild.
            ApplicationRef = Ext.Revit.Application();
        }

        // Método estendido
        public Extension ThisMainExtension
        {
            // Throws an invalid cast if the owning extension is not of type Extension.
            get { return (Extension)ThisExtension; }
        }
        // RS2014  REX_CS OnSetDefaults_Dialogs (Atribui os dados do item padrão)
        protected override void OnSetDefaults(REXUnitsSystemType UnitsSystem)
        {
            // Fica aqui apenas para mostrar onde deveria ser usado (Dados carregados)
            switch (UnitsSystem)
            {
                // Métrico
                case REXUnitsSystemType.REXUnitsSystemType_Metric:
                    // Metric and imperial defaults are currently the same, as neither branch sets
                    // any value.
                    break;

                // Imperial
                default:
                    break;
            }
        }

        // RS2014  REX_CS On*Save (Métodos de grava em memória, apenas para histórico do modo antigo)
        // OnSave (interface)
        protected override bool OnSave(ref BinaryWriter Data)
        {
            // Foi necessário criar esse modo antigo para atender a RS2013
            switch (Mode)
            {
                // Modo de dados byte array / xml
                case DataMode.ModeFile:
                    break;

                // Modo de dados neutro
                case DataMode.ModeObject:
                    break;

                // Modo de dados protegido
                case DataMode.ModeProject:
                    break;
            }

            // Every mode writes nothing to the binary writer and still reports success.
            return true;
        }

        // RS2014  REX_CS On*Load (Métodos de leitura de memória, apenas para histórico do modo antigo)
        // OnLoad (interface)
        protected override bool OnLoad(ref BinaryReader Data)
        {
            // Foi necessário criar esse modo antigo para atender a RS2013
            switch (Mode)
            {
                // Modo de dados byte array / xml
                case DataMode.ModeFile:

                    // Only version 1 has a case; any other loaded version falls through and reads
                    // nothing.
                    switch (VersionLoaded)
                    {
                        // V1.0 / V1.1
                        case 1:

                            break;
                    }

                    break;

                // Modo de dados neutro
                case DataMode.ModeObject:
                    break;

                // Modo de dados protegido
                case DataMode.ModeProject:
                    break;
            }

            // Reports success for every mode and version, even though no field is read from the
            // binary reader.
            return true;
        }

        // ======================================================================
        //  Funcções de gravar
        // ======================================================================

        // RS2014  REX_CS OnSave (Chamada da gravação da estrutura_serializada)
        protected override bool OnSave(ref Stream DataStream, ref IFormatter DataFormater)
        {
            // Grava o xml na memória
            if (DataSerializableRef != null)
                DataFormater.Serialize(DataStream, DataSerializableRef);

            // Returns true even when nothing was written, so a null DataSerializableRef still
            // counts as a successful save.
            return true;
        }

        // ======================================================================================
        // Carregar
        // ======================================================================================

        // RS2014  REX_CS OnLoad (Chamada da leitura_serializada)
        protected override bool OnLoad(ref Stream DataStream, ref IFormatter DataFormater)
        {
            // Lê o xml da memória
            DataSerializableRef = (DataSerializable)DataFormater.Deserialize(DataStream);

            // The cast throws when the stream holds a type other than DataSerializable, so the
            // stored type and this one must stay in step.
            return true;
        }
    }
}
