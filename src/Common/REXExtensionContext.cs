using System;

namespace REX.Common
{
    /// <summary>
    /// Klasa opisujaca Context programu.
    /// </summary>
    public class REXExtensionContext
    {
        public REXControl Control;

        public REXExtensionContext()
        {
            // Control is a struct field, so these assignments change the context's own copy; Flags
            // gets a fresh value before UserInterface is set, since that setter writes into Flags.
            Control.Flags = new REXControlFlags();
            Control.ShowErrorsDialog = true;
            // Setting UserInterface through its property also sets Flags.UserInterface to true as
            // a side effect.
            Control.UserInterface = true;
            Control.RunContext = "";
            Control.VerifySelection = false;
            Control.NoUI = false;
            Control.LanguagesSupport = true;
            Control.StandardRunContext = REXStandardRunContext.None;
            Control.ForceHideManager = false;
            Control.InteractiveCommand = false;
            // This must stay after the UserInterface assignment, otherwise the setter would leave
            // Flags.UserInterface at true instead of false.
            Control.Flags.UserInterface = false;
            Control.RegionalSettingsSupport = false;
            Control.StandardOwner = REXStandardOwner.Parent;
            Control.Owner = "";
            // APIContext is not set here and keeps the struct default of false.
            Control.LevelType = REXLevelType.Standard;
        }

        #region Support enums and structs

        #region Enums...

        /// <summary>
        /// Owner Inventor/Revit
        /// </summary>
        public enum REXStandardOwner
        {
            /// <summary>
            /// Value 0 is what a freshly zeroed REXControl holds before this constructor assigns
            /// it.
            /// </summary>
            Parent = 0,
            Revit = 1,
            ASD = 3,
            RSA = 4,
            Other = 6,
            None = -1,
        }


        /// <summary>
        /// Programy z ktorych zostala wywolana aplikacja REX_BIM
        /// </summary>
        public enum REXStandardRunContext
        {
            /// <summary>
            /// None is also the zero default of a new REXControl.
            /// </summary>
            None = 0,
            Other = 1,
            RCad = 2,
            Robot = 3,
            Revit = 4,
            ESOP = 5,
            CBS = 6,

            //oznacza ze zostala wywolana procedura wewnetrzna w aplikacji
            OperationClear = 7,
            OperationUpdate = 8,
            OperationEditTemplate = 9,
        }

        #endregion

        #region Structs - Opcje contextu programu

        /// <summary>
        /// The flag here records that UserInterface was explicitly assigned, apart from the value
        /// it was given.
        /// </summary>
        public struct REXControlFlags
        {
            //Akcje wykonywane w grupie operacji
            public bool UserInterface;
        }


        /// <summary>
        /// Zmienna okreslajaca poziom programu, dostepny tylko w REX_BIM
        /// </summary>
        public enum REXLevelType
        {
            Standard = 0,
            RSA = 1,
            Revit = 2,
        }

        /// <summary>
        /// Opcje uruchamiania REXCommandManager-a
        /// </summary>
        public struct REXControl
        {

            /// <summary>
            /// Dostepne w REX_BIM, wyswietlanie RUN-ow, chyba jest tylko do trybu przegladu procedur
            /// </summary>
            public bool ShowErrorsDialog;

            /// <summary>
            /// Okresla czy mamy pokazywac interface REX_BIM, user monit okresla czy pokazac po zakonczeniu dzialania 
            /// </summary>
            bool UserInterfaceVal;
            /// <summary>
            /// Reading a copy of REXControl and setting this on the copy updates only the copy's
            /// flag.
            /// </summary>
            public bool UserInterface
            {
                get { return UserInterfaceVal; }
                // Every assignment marks the flag, even when the same value is assigned again.
                set { UserInterfaceVal = value; Flags.UserInterface = true; }
            }

            /// <summary>
            /// Tworzy kontext, ktory przekazujemy do procedur
            /// Zmienna wykorzystywana w aplikacjach Robot, RCad
            /// Przydatna przy zamykaniu programu
            /// </summary>
            public string RunContext;

            /// <summary>
            /// Z jakiego programu wywolywana jest procedura
            /// </summary>
            public REXStandardRunContext StandardRunContext;

            /// <summary>
            /// Wstawia kod testujacy poprawnosc obiektow przed wykonaniem procedury rex na tych obiektach.
    		/// Aktualnie wykorzystywane w obsludze sesji i ochronie drawingow.
    		/// </summary>
            public bool VerifySelection;

            /// <summary>
            /// Informuje czy kontext procedury jest API Context czyli wykonywane na obiektach API
            /// </summary>
            public bool APIContext;

            /// <summary>
            /// Mowi nam czy procedura moze wyswietlac odwolania do user interface 
            /// </summary>
            public bool NoUI;

            public bool LanguagesSupport;
            public bool ForceHideManager;
            public bool InteractiveCommand;
            public bool RegionalSettingsSupport;

            /// <summary>
            /// Typ poziomu wykonywania programu
            /// </summary>
            public REXLevelType LevelType;

            /// <summary>
            /// Owner Revit/Inventor
            /// </summary>
            public REXStandardOwner StandardOwner;

            /// <summary>
            /// do rozpoznania firm i innych takich tam
            /// </summary>
            public string Owner;

            /// <summary>
            /// Flagi...gorsza wersja var_type
            /// </summary>
            public REXControlFlags Flags;
        }
    }
    #endregion
        #endregion
}
