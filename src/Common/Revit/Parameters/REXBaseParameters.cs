/*
 * Binds the add-in's shared parameters to a Revit document and reads and writes their string
 * values on elements. Setup points the session's shared parameters file at the add-in's file and
 * loads definitions for two parameter sets in turn, switching between them through UseParameters.
 * It then binds or removes them on a category set. On each exit after the user's file name has
 * been saved, EndSetup puts that name back. Extension ids are read from an element or its host
 * (rebar and opening hosts) across both parameter sets. Generated elements are tracked as an
 * id-to-UniqueId map serialized into the project information's Group parameter, which the Load,
 * Save, Free, Clear and Verify methods all read and rewrite.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.UI;


using Autodesk.REX.Framework;

using REX.Common;
using REX.Common.Parameters;



namespace REX.Common.Revit.Parameters
{
	/// <summary>
	/// Ties the generic parameter control to Revit's Application and Element types. Every method
	/// that touches the document goes through ActiveDocument, which returns null while RevitApp is
	/// unset; in the shown code only the main Setup overload sets RevitApp.
	/// </summary>
	public class REXBaseParameters : REXParametersControl2<Autodesk.Revit.ApplicationServices.Application, Autodesk.Revit.DB.Element>
	{
		/// <summary>
		/// Raised from the three-argument Setup before binding. Handlers receive a new empty list
		/// and add categories to it. Those categories are appended after the built-in defaults, so
		/// a handler can extend the defaults but cannot remove any.
		/// </summary>
		public delegate void QueryCategoriesEventHandler( List<BuiltInCategory> ListCategory );
		public event QueryCategoriesEventHandler			QueryCategories;

		/// <summary>
		/// Set by the main Setup overload on each call; Valid and ActiveDocument report nothing
		/// until it is non-null.
		/// </summary>
		protected Autodesk.Revit.ApplicationServices.Application	RevitApp		    = null;

		/// <summary>
		/// Created lazily from RevitApp the first time it is needed and then kept. A later Setup
		/// with a different Application object still uses the UI wrapper built from the first one.
		/// </summary>
		private UIApplication		appUI           = null;

		/// <summary>
		/// Backing value of REXParametersFile; the shown code only reads and writes it through that
		/// property.
		/// </summary>
		private string				REXParametersFileVal	= "";
		/// <summary>
		/// The user's shared parameters file name, captured at the start of a Setup run.
		/// RestoreRevitParametersFile writes it back and resets it to null, so a second restore
		/// does nothing.
		/// </summary>
		private string				OldParametersFileVal	= null;

        /// <summary>
        /// File names for the compatible and current parameter sets, built once in the constructor
        /// by GetParamsFileName. GetREXParamsPath picks one according to which set is active.
        /// </summary>
        private string FileREXParamsCompatible  = null;
        private string FileREXParams            = null;

        /// <summary>
        /// Category list last built by the public three-argument Setup, made of the defaults plus
        /// QueryCategories additions. GetElements uses it to choose which elements to scan and
        /// replaces it with an empty list when it is null.
        /// </summary>
        private List<BuiltInCategory> ListCategory = null;

		public REXBaseParameters()
		{
            FileREXParamsCompatible = GetParamsFileName  (REXConst.ENG_DedicatedCompatibileVersionName);
            FileREXParams           = GetParamsFileName (REXConst.ENG_DedicatedVersionName);

			REXParametersFileVal    = "";
		}

        /// <summary>
        /// Runs Setup in check mode with no category list. The parameters file is still loaded and
        /// the user's file name restored, but nothing is bound. The result says whether the project
        /// information already carries the Parameters parameter; it is false when no document is
        /// open or the file cannot be loaded.
        /// </summary>
        public override bool Exists(Autodesk.Revit.ApplicationServices.Application RevitApp)
		{
			return Setup( RevitApp, null, null, true );
		}
        /// <summary>
        /// Default entry point: binds, rather than removes, parameters on the default category
        /// list.
        /// </summary>
        public override bool Setup(Autodesk.Revit.ApplicationServices.Application RevitApp, DelegateGetExtensionName GetExtensionName)
		{
			return Setup( RevitApp, GetExtensionName, false );
		}
        /// <summary>
        /// Builds the category list, lets QueryCategories subscribers extend it and stores it in
        /// ListCategory for GetElements. It then runs the full Setup with Check false. Remove set
        /// to true unbinds the definitions instead of binding them.
        /// </summary>
        public bool Setup(Autodesk.Revit.ApplicationServices.Application RevitApp, DelegateGetExtensionName GetExtensionName, bool Remove)
		{
			// The UI wrapper is needed for the selection and the active document; it is created
			// here because Valid may not have run yet.
			if( appUI == null )
			{
				appUI = new UIApplication(RevitApp);
			}

			// Default categories to bind to. Entries written as cast integers are matched the same
			// way as the named ones: CreateCategories compares the integer value with each
			// document category id. Some categories occur twice, which is harmless because
			// CreateCategories visits each document category once and breaks after the first
			// match.
			BuiltInCategory[] CategoriesBuilt = 
			{				
				(BuiltInCategory)(-2003101)					,
				BuiltInCategory.OST_Columns					,
				(BuiltInCategory)(-2001331)					,
				BuiltInCategory.OST_Walls					,
				BuiltInCategory.OST_Floors					,
				BuiltInCategory.OST_StructuralFoundation	,
				BuiltInCategory.OST_StructuralColumns		,
				BuiltInCategory.OST_StructuralFraming		,
				BuiltInCategory.OST_StructuralTruss			,
				BuiltInCategory.OST_StructuralStiffener		,
				(BuiltInCategory)(-2009030)					,
				BuiltInCategory.OST_Grids					,
				BuiltInCategory.OST_Lines					,
				(BuiltInCategory)(-2000898)					,
				BuiltInCategory.OST_TextNotes				,
				BuiltInCategory.OST_Mass					,
				BuiltInCategory.OST_Casework				,
				BuiltInCategory.OST_Ceilings				,
				BuiltInCategory.OST_CommunicationDevices	,
				BuiltInCategory.OST_CurtainWallPanels		,
                BuiltInCategory.OST_DataDevices             ,
                BuiltInCategory.OST_DetailComponents        ,
                BuiltInCategory.OST_Doors                   ,
                BuiltInCategory.OST_DuctAccessory           ,
                BuiltInCategory.OST_DuctFitting             ,
                BuiltInCategory.OST_ElectricalEquipment     ,
                BuiltInCategory.OST_ElectricalFixtures      ,
                BuiltInCategory.OST_FireAlarmDevices        ,
                BuiltInCategory.OST_Floors                  ,
                BuiltInCategory.OST_Furniture               ,
                BuiltInCategory.OST_GenericModel            ,
                BuiltInCategory.OST_LightingDevices         ,
                BuiltInCategory.OST_LightingFixtures        ,
                (BuiltInCategory)(-2005022)                 ,
                BuiltInCategory.OST_MechanicalEquipment     ,
                BuiltInCategory.OST_NurseCallDevices        ,
                BuiltInCategory.OST_Parking                 ,
                BuiltInCategory.OST_PipeAccessory           ,
                BuiltInCategory.OST_PipeFitting             ,
                BuiltInCategory.OST_PlumbingFixtures        ,
                (BuiltInCategory)(-2001200)                 ,
                BuiltInCategory.OST_Rebar                   ,
                BuiltInCategory.OST_Roofs                   ,
                BuiltInCategory.OST_Rooms                   ,
                BuiltInCategory.OST_SecurityDevices         ,
                BuiltInCategory.OST_SpecialityEquipment     ,
                BuiltInCategory.OST_Sprinklers              ,
                BuiltInCategory.OST_Stairs                  ,
                BuiltInCategory.OST_StructuralColumns       ,
                BuiltInCategory.OST_StructuralFoundation    ,
                BuiltInCategory.OST_StructuralFraming       ,
                BuiltInCategory.OST_StructuralStiffener     ,
                BuiltInCategory.OST_TelephoneDevices        ,
                (BuiltInCategory)(-2009600)                 ,
                BuiltInCategory.OST_Walls                   ,
                BuiltInCategory.OST_Windows                 ,
                BuiltInCategory.OST_Wire                    ,
                (BuiltInCategory)(-2005012)                 ,
                (BuiltInCategory)(-2005025)                 ,
                BuiltInCategory.OST_DataDeviceTags          ,
                (BuiltInCategory)(-2005028)                 ,
                BuiltInCategory.OST_DoorTags                ,
                (BuiltInCategory)(-2008017)                 ,
                (BuiltInCategory)(-2008061)                 ,
                (BuiltInCategory)(-2008003)                 ,
                (BuiltInCategory)(-2008014)                 ,
                (BuiltInCategory)(-2008038)                 ,
                (BuiltInCategory)(-2005003)                 ,
                (BuiltInCategory)(-2005004)                 ,
                BuiltInCategory.OST_FireAlarmDeviceTags     ,
                (BuiltInCategory)(-2008004)                 ,
                (BuiltInCategory)(-2008048)                 ,
                (BuiltInCategory)(-2005026)                 ,
                (BuiltInCategory)(-2005006)                 ,
                (BuiltInCategory)(-2005013)                 ,
                (BuiltInCategory)(-2005024)                 ,
                (BuiltInCategory)(-2005255)                 ,
                (BuiltInCategory)(-2005254)                 ,
                (BuiltInCategory)(-2005253)                 ,
                BuiltInCategory.OST_LightingDeviceTags      ,
                (BuiltInCategory)(-2005008)                 ,
                (BuiltInCategory)(-2005251)                 ,
                (BuiltInCategory)(-2003405)                 ,
                (BuiltInCategory)(-2005027)                 ,
                (BuiltInCategory)(-2005009)                 ,
                BuiltInCategory.OST_NurseCallDeviceTags     ,
                (BuiltInCategory)(-2005017)                 ,
                (BuiltInCategory)(-2009011)                 ,
                (BuiltInCategory)(-2008056)                 ,
                (BuiltInCategory)(-2008060)                 ,
                (BuiltInCategory)(-2008047)                 ,
                (BuiltInCategory)(-2005021)                 ,
                (BuiltInCategory)(-2005010)                 ,
                (BuiltInCategory)(-2005250)                 ,
                (BuiltInCategory)(-2009020)                 ,
                (BuiltInCategory)(-2006080)                 ,
                (BuiltInCategory)(-2000266)                 ,
                BuiltInCategory.OST_RoomTags                ,
                BuiltInCategory.OST_SecurityDeviceTags      ,
                (BuiltInCategory)(-2001269)                 ,
                (BuiltInCategory)(-2005016)                 ,
                (BuiltInCategory)(-2005014)                 ,
                BuiltInCategory.OST_SprinklerTags           ,
                (BuiltInCategory)(-2009040)                 ,
                (BuiltInCategory)(-2005018)                 ,
                (BuiltInCategory)(-2005019)                 ,
                (BuiltInCategory)(-2005015)                 ,
                (BuiltInCategory)(-2001355)                 ,
                BuiltInCategory.OST_TelephoneDeviceTags     ,
                (BuiltInCategory)(-2005030)                 ,
                (BuiltInCategory)(-2005011)                 ,
                (BuiltInCategory)(-2000450)                 ,
                (BuiltInCategory)(-2008057)                 ,
                BuiltInCategory.OST_Topography              ,
                (BuiltInCategory)(-2001342)                 ,
                (BuiltInCategory)(-2009526)                 ,
                (BuiltInCategory)(-2001341)                 ,
			};

            // A fresh list is made on every call, so categories that handlers added in an earlier
            // Setup do not accumulate.
            ListCategory = new List<BuiltInCategory>(CategoriesBuilt);

            if (QueryCategories != null)
			{
                List<BuiltInCategory> builtInCatDlg = new List<BuiltInCategory>();
                // Handlers fill a separate empty list, which is appended after the defaults.
                QueryCategories(builtInCatDlg);
                ListCategory.AddRange(builtInCatDlg);
			}

			return Setup( RevitApp, GetExtensionName, this.ListCategory, false, Remove );
		}

		/// <summary>
		/// Checks the chain of RevitApp, UI application, active UI document and its document; any
		/// missing link gives false. ActiveDocument depends on this test, so it yields null before
		/// Setup has run and when no project is open.
		/// </summary>
		public override bool Valid()
		{
			if (RevitApp == null)
			{
				return false;
			}

			if( appUI == null )
			{
				appUI = new UIApplication(RevitApp);
			}

			if( appUI == null )
			{
				return false;
			}

			if (appUI.ActiveUIDocument == null)
			{
				return false;
			}

			if( appUI.ActiveUIDocument.Document == null )
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns null rather than throwing when Valid fails. GetProjectElement and GetElement use
		/// it without a null check, so they require an open document.
		/// </summary>
		public Document ActiveDocument
		{
			get
			{
				if( Valid() )
				{
					return appUI.ActiveUIDocument.Document;
				}

				return null;
			}
		}

        /// <summary>
        /// The result depends on whether the Extensions parameter resolves on the element through
        /// GetElementParameter. That lookup also yields null when it throws.
        /// </summary>
        public override bool ValidParameter(Autodesk.Revit.DB.Element Element, REXParameter.ParameterType ParameterType)
		{
			if( GetElementParameter( Element, REXParameter.ParameterType.Extensions ) == null )
			{
				return false;
			}

			return true;
		}

        public override Autodesk.Revit.DB.Element GetProjectElement()
        {
            return ActiveDocument.ProjectInformation;
        }

        /// <summary>
        /// Wraps the integer in an ElementId and looks it up in the active document.
        /// </summary>
        public override Autodesk.Revit.DB.Element GetElement(int Id)
		{
			ElementId eId = new ElementId(Id);
			return ActiveDocument.GetElement(eId);
		}
        /// <summary>
        /// Integer form of the id, the same key used by the generated-elements map and the update
        /// cache.
        /// </summary>
        public override int GetElementId(Autodesk.Revit.DB.Element Element)
		{
			return Element.Id.IntegerValue;
		}

		//-------------------------------------------------------------------------------
		//
		//		Multiselection functions
		//
		//-------------------------------------------------------------------------------
		public override bool Multiselection( )
		{
			// Defaults to comparing hosts, so several rebars or openings in one host count as a
			// single selection.
			return Multiselection( true );
		}

		/// <summary>
		/// With HostsOnly, each selected element is replaced by its host when GetHostElement finds
		/// one, and the method returns true as soon as two different ids appear. Example: two
		/// rebars in wall 10 give false; adding element 12 gives true when that element is reached.
		/// Without HostsOnly it tests only whether more than one element is selected.
		/// </summary>
		public override bool Multiselection( bool HostsOnly )
		{            
			if( HostsOnly )
			{
                Autodesk.Revit.DB.Element PrevElement = null;
                foreach (Autodesk.Revit.DB.Element Element in appUI.ActiveUIDocument.Selection.Elements)
				{
                    Autodesk.Revit.DB.Element HostElement = GetHostElement(Element);
					if( HostElement == null )
					{
						HostElement = Element;
					}

					// The first resolved element becomes the reference, and each later one is
					// compared only against it.
					if( HostElement != null && PrevElement == null )
					{
						PrevElement = HostElement;
					}
					else if( HostElement != null && PrevElement != null && HostElement.Id.IntegerValue != PrevElement.Id.IntegerValue )
					{
						return true;
					}
				}

				return false;
			}
			else
			{
				return appUI.ActiveUIDocument.Selection.Elements.Size > 1;
			}
		}
		/// <summary>
		/// True for an empty selection; it reads the selection directly and so needs an active UI
		/// document.
		/// </summary>
		public override bool NoSelection()
		{
			return appUI.ActiveUIDocument.Selection.Elements.Size == 0;
		}

		//-------------------------------------------------------------------------------
		//
		//		Parameters functions
		//
		//-------------------------------------------------------------------------------
		public override string GetExtensionIdFromSelection( )
		{
            // Starts with no hint element, so only the selection is searched.
            Autodesk.Revit.DB.Element HostElementRet = null;
            return GetExtensionIdFromSelection(ref HostElementRet);
		}
        /// <summary>
        /// If the caller passes a host hint, that element is tried first, and the selection is
        /// searched only when the hint yields nothing. On return HostElementRet holds the element
        /// the id came from. If nothing matches, the result is the last per-element value, which
        /// may be empty or null.
        /// </summary>
        public override string GetExtensionIdFromSelection(ref Autodesk.Revit.DB.Element HostElementRet)
		{
			string Id = "";

			if( HostElementRet != null )
			{
                // The hint is passed both as the element and as the by-ref result, so it may be
                // replaced by its host.
                Id = GetExtensionIdFromElement(HostElementRet, ref HostElementRet);
				if( Id != "" && Id != null )
				{
					return Id;
				}

			}

            foreach (Autodesk.Revit.DB.Element Element in appUI.ActiveUIDocument.Selection.Elements)
			{
                Id = GetExtensionIdFromElement(Element, ref HostElementRet);
				if( Id != "" && Id != null )
				{
					return Id;
				}
			}

			return Id;
		}
        public override string GetExtensionIdFromElement(Autodesk.Revit.DB.Element Element, ref Autodesk.Revit.DB.Element HostElementRet)
		{
			return GetExtensionIdFromElement( Element, ref HostElementRet, true );
		}
        /// <summary>
        /// Resolves the element to its host when RecognizeHost is set, falling back to the element
        /// itself, then tries both parameter sets. In each pass, a host whose state is Ok, Copied
        /// or Other first supplies its Extension value. If that value is empty, the extension list
        /// of the element is used and its first entry returned. Hosts in any other state are
        /// skipped for that pass.
        /// </summary>
        public override string GetExtensionIdFromElement(Autodesk.Revit.DB.Element Element, ref Autodesk.Revit.DB.Element HostElementRet, bool RecognizeHost)
		{
			string Id = "";

			Autodesk.Revit.DB.Element Host = null;
			if( RecognizeHost )
			{
				Host = GetHostElement( Element );
			}

			if( Host == null )
			{
				Host = Element;
			}

			if( Host == null )
			{
				return Id;
			}

			// Pass 0 calls UseParameters(true) and pass 1 calls UseParameters(false). Whichever
			// pass returns early leaves its set active, and a full run leaves the false set active
			// for later calls.
			for( byte i=0; i<2; i++ ) // promote upgrade
			{
				UseParameters( i == 0);
				REXParameter.ParameterState State = this.State( Host, true );
				if( State == REXParameter.ParameterState.Ok ||
					State == REXParameter.ParameterState.Copied ||
					State == REXParameter.ParameterState.Other )
				{

					Id = GetValue( Host, REXParameter.ParameterType.Extension );
					if( Id != "" && Id != null )
					{
						HostElementRet = Host;
						return Id;
					}
					else
					{
						// search extensions
                        List<Autodesk.Revit.DB.Element> HostElements = new List<Autodesk.Revit.DB.Element>();
                        // This resolves the host from Element as the RecognizeHost flag says.
                        List<string> Ids = GetExtensionsIdFromElement(Element, ref HostElements, RecognizeHost);
						// The list shares its index with HostElements, so entry 0 in both belongs
						// together.
						if( Ids != null && Ids.Count > 0 )
						{
							HostElementRet = HostElements[ 0 ];
							return Ids[ 0 ];
						}
					}
				}
			}

			return Id;
		}

        public override string[] GetExtensionsIdFromSelection()
		{
            Autodesk.Revit.DB.Element HostElementRet = null;
            return GetExtensionsIdFromSelection(ref HostElementRet);
		}

        public override List<string> GetExtensionsListIdFromSelection(ref List<Autodesk.Revit.DB.Element> HostElementsRet)
        {
            // Defaults to removing duplicates by extension id rather than by host.
            return GetExtensionsListIdFromSelection(ref HostElementsRet, false);
        }
        /// <summary>
        /// Collects extension ids from every selected element and keeps Ids in step with the hosts
        /// it adds to HostElementsRet. With Explicite, an id is added whenever its host is not yet
        /// in HostElementsRet, so the same extension on two walls gives two entries. Without it, an
        /// id is added only once, with the first host found. Hosts already in HostElementsRet on
        /// entry stay at its front and, with Explicite, exclude their extensions from the result.
        /// </summary>
        public List<string> GetExtensionsListIdFromSelection(ref List<Autodesk.Revit.DB.Element> HostElementsRet, bool Explicite)
		{
			List<string> Ids = new List<string>();


			// Both branches run the same loop; they differ only in whether the caller supplied a
			// non-empty host list.
			if( HostElementsRet != null && HostElementsRet.Count > 0 )
			{
                foreach (Autodesk.Revit.DB.Element Element in appUI.ActiveUIDocument.Selection.Elements)
                {
                    List<Autodesk.Revit.DB.Element> SubHostElements = new List<Autodesk.Revit.DB.Element>();
                    List<string> SubIds = GetExtensionsIdFromElement(Element, ref SubHostElements);
                    if (SubIds != null && SubIds.Count > 0)
                    {
                        for (int i = 0; i < SubIds.Count; i++)
                        {
                            if (Explicite)
                            {
                                // Matching is by integer id, so a host reached through two
                                // selected elements, such as a rebar and the wall itself, is
                                // recorded once.
                                if (HostElementsRet.Find(delegate(Autodesk.Revit.DB.Element el) { return SubHostElements[i].Id.IntegerValue == el.Id.IntegerValue; }) == null)
                                {
                                    Ids.Add(SubIds[i]);
                                    HostElementsRet.Add(SubHostElements[i]);
                                }
                            }
                            else
                            {
                                // Only the id matters here: a second host carrying an extension
                                // already seen is dropped.
                                if (!Ids.Contains(SubIds[i]))
                                {
                                    Ids.Add(SubIds[i]);
                                    HostElementsRet.Add(SubHostElements[i]);
                                }
                            }
                        }
                    }
                }

				return Ids;
			}
			else
			{
                foreach (Autodesk.Revit.DB.Element Element in appUI.ActiveUIDocument.Selection.Elements)
				{

                    List<Autodesk.Revit.DB.Element> SubHostElements = new List<Autodesk.Revit.DB.Element>();
                    List<string> SubIds = GetExtensionsIdFromElement(Element, ref SubHostElements);
                    if (SubIds != null && SubIds.Count > 0)
                    {
                        for (int i = 0; i < SubIds.Count; i++)
                        {
                            if (Explicite)
                            {
                                if (HostElementsRet.Find(delegate(Autodesk.Revit.DB.Element el) { return SubHostElements[i].Id.IntegerValue == el.Id.IntegerValue; }) == null)
                                {
                                    Ids.Add(SubIds[i]);
                                    HostElementsRet.Add(SubHostElements[i]);
                                }
                            }
                            else
                            {
                                if (!Ids.Contains(SubIds[i]))
                                {
                                    Ids.Add(SubIds[i]);
                                    HostElementsRet.Add(SubHostElements[i]);
                                }
                            }
                        }
                    }
                }

				return Ids;
			}
		}

        public override List<string> GetExtensionsIdFromElement(Autodesk.Revit.DB.Element Element, ref List<Autodesk.Revit.DB.Element> HostElementsRet)
		{
			return GetExtensionsIdFromElement( Element, ref HostElementsRet, true );
		}
        /// <summary>
        /// Gathers every extension id a host carries across both parameter sets. This includes the
        /// Extension parameter value when the host state is Ok, Copied or Other, plus each named
        /// module from GetExtensions, which is read in every pass regardless of state. Duplicates
        /// are skipped, and each added id appends the host once, so the ids and the hosts added by
        /// this call line up index by index. Returns null only when both the element and its host
        /// are null.
        /// </summary>
        public override List<string> GetExtensionsIdFromElement(Autodesk.Revit.DB.Element Element, ref List<Autodesk.Revit.DB.Element> HostElementsRet, bool RecognizeHost)
		{
			List<string> Ids = new List<string>();
			string Id = "";

            Autodesk.Revit.DB.Element Host = null;
			if( RecognizeHost )
			{
				Host = GetHostElement( Element );
			}

			if( Host == null )
			{
				Host = Element;
			}

			if( Host == null )
			{
				return null;
			}

			// As in the single-id lookup, this leaves UseParameters(false) in effect afterwards.
			for( byte i=0; i<2; i++ ) // promote upgrade
			{
				UseParameters( i == 0 );
				REXParameter.ParameterState State = this.State( Host, true );
				if( State == REXParameter.ParameterState.Ok ||
					State == REXParameter.ParameterState.Copied ||
					State == REXParameter.ParameterState.Other )
				{
					Id = GetValue( Host, REXParameter.ParameterType.Extension );
					if( Id != "" && Id != null && !Ids.Contains( Id ) )
					{
						Ids.Add(Id);
						HostElementsRet.Add(Host);
					}
				}

                List<REXExtensionModule> Extensions = GetExtensions(Host);
				if( Extensions != null )
				{
					foreach( REXExtensionModule Extension in Extensions )
					{
						if( Extension.Name != "" && !Ids.Contains( Extension.Name ) )
						{
							Ids.Add( Extension.Name );
							HostElementsRet.Add( Host );
						}
					}
				}
			}

			return Ids;
		}

        /// <summary>
        /// Only Rebar and Opening are unwrapped to their Host. Any other element, a null element or
        /// a missing host gives null, and callers then fall back to the element itself.
        /// </summary>
        public Autodesk.Revit.DB.Element GetHostElement(Autodesk.Revit.DB.Element Element)
        {
            if (Element != null)
            {
                if (Element is Autodesk.Revit.DB.Structure.Rebar)
                {
                    Autodesk.Revit.DB.Structure.Rebar Rebar = Element as Autodesk.Revit.DB.Structure.Rebar;
                    if (Rebar != null)
                    {

                        Autodesk.Revit.DB.Element Host = Rebar.Host;

                        if (Host != null) return Host;
                    }
                }
                if (Element is Opening)
                {
                    Opening Opening = Element as Opening;
                    if (Opening != null)
                    {
                        Autodesk.Revit.DB.Element Host = Opening.Host;

                        if (Host != null) return Host;
                    }
                }
            }
            return null;
        }




        /// <summary>
        /// Writes the string through Parameter.Set and returns false when the parameter is absent
        /// or Set reports failure. Value is passed by ref but is not changed here.
        /// </summary>
        public override bool SetValue(Autodesk.Revit.DB.Element Element, REXParameter.ParameterType Type, ref string Value)
		{
            Autodesk.Revit.DB.Parameter p = GetElementParameter(Element, Type);
			if( p != null )
			{
				return p.Set( Value );
			}

			return false;
		}
        /// <summary>
        /// Returns an empty string when the parameter is absent. A present parameter returns
        /// AsString, and callers here test for both null and empty.
        /// </summary>
        public override string GetValue(Autodesk.Revit.DB.Element Element, REXParameter.ParameterType Type)
		{
            Autodesk.Revit.DB.Parameter p = GetElementParameter(Element, Type);
			if( p != null )
			{
				return p.AsString();
			}

			return "";
		}

        public string REXParametersFile
		{
			get { return REXParametersFileVal; }
			set { REXParametersFileVal = value; }
		}


		/// <summary>
		/// Check and Remove default to false, so these overloads bind parameters.
		/// </summary>
		protected virtual bool Setup( Autodesk.Revit.ApplicationServices.Application RevitApp, DelegateGetExtensionName GetExtensionName, List<BuiltInCategory> ListCategory )
		{
			return Setup( RevitApp, GetExtensionName, ListCategory, false );
		}
		protected virtual bool Setup( Autodesk.Revit.ApplicationServices.Application RevitApp, DelegateGetExtensionName GetExtensionName, List<BuiltInCategory> ListCategory, bool Check )
		{
			return Setup(  RevitApp, GetExtensionName, ListCategory, Check, false );
		}
		/// <summary>
		/// Main routine. It returns false without touching the shared parameters file when RevitApp
		/// is null or no document is open. Otherwise it loads definitions for both parameter sets.
		/// In check mode it then reports whether the Parameters parameter is on the project
		/// information. When the Tag parameter is already bound and MustUpdate says no, it stops
		/// with true. Otherwise it builds the category set (the given list, or every category that
		/// allows bound parameters) and binds or removes. Any exception is logged and gives false.
		/// </summary>
		protected virtual bool Setup( Autodesk.Revit.ApplicationServices.Application RevitApp, DelegateGetExtensionName GetExtensionName, List<BuiltInCategory> ListCategory, bool Check, bool Remove )
		{
			if( RevitApp == null )
			{
				return false;
			}

			this.RevitApp = RevitApp;
			// AppRef is the base class's copy of the application, which the regional settings
			// methods below pass on.
			AppRef = RevitApp;

			this.GetExtensionName = GetExtensionName;

			// This return happens before the file name is saved, so no restore is needed.
			if( ActiveDocument == null )
			{
				return false;
            }

			try
			{
				// The user's shared parameters file name is saved before ReadParametersData
				// points Revit at the add-in's own file. Every return path below goes through
				// EndSetup, which puts the saved name back. Returning without EndSetup would leave
				// the add-in file assigned in the session.
				OldParametersFileVal = RevitApp.SharedParametersFilename;

				DefinitionFile DefFile = null;
				// Leaves the second parameter set active and DefFile set to the second pass's
				// file; the group lookup and binding below use that set.
				if( !ReadParametersData( out DefFile ) )
				{
					EndSetup( );
					return false;
				}
				if( DefFile == null )
				{
					EndSetup( );
					return false;
				}

				// Stays false on a first bind. It becomes true only when the Tag parameter already
				// exists and MustUpdate asks for it, which makes BindParameters rebind while
				// keeping stored values.
				bool Update = false;

				Autodesk.Revit.DB.Element project = ActiveDocument.ProjectInformation;
				// Check mode stops before any category is built or bound.
				if( Check )
				{
					if( GetElementParameter( project, REXParameter.ParameterType.Parameters ) != null )
					{
						EndSetup( );
						return true;
					}
					else
					{
						EndSetup( );
						return false;
					}
				}

				// Tag on the project information marks parameters that are already bound. Remove
				// skips this test, so removal goes on to build categories and unbind.
				if( !Remove && project != null && GetElementParameter( project, REXParameter.ParameterType.Tag ) != null )
				{
					Update = MustUpdate( );
					if( !Update )
					{
						EndSetup( );
						return true;
					}
				}

				CategorySet Categories;
				if( ListCategory != null )
				{
					// A null from CreateCategories means the set could not be created. A list that
					// matches no document category still gives an empty set, which is passed on.
					Categories = CreateCategories( ListCategory );
					if( Categories == null )
					{
						EndSetup( );
						return false;
					}
				}
				else
				{
					Categories = CreateAllCategories();
					if (Categories == null)
					{
						EndSetup();
						return false;
					}
				}

				if( Remove )
				{
					RemoveParameters( Categories, DefFile );
				}
				else
				{
					BindParameters( Categories, DefFile, Update );
				}

				EndSetup( );

				return true;
			}
			catch (Exception ex)
			{
				REXLogger.Log( REXLogger.Level.ERROR, "REXParameters.Setup exception!:", ex );
				EndSetup( );
				return false;
			}
		}

        /// <summary>
        /// Errors while restoring are logged and swallowed, so the caller's own result and
        /// exception handling stay in charge.
        /// </summary>
        protected virtual void EndSetup()
        {
            try
            {
                RestoreRevitParametersFile();
            }
            catch (Exception ex)
            {
                REXLogger.Log(REXLogger.Level.ERROR, "REXParameters.EndSetup exception!:", ex);
            }

        }

        /// <summary>
        /// Collects elements in any of the categories from ListCategory, using one
        /// ElementCategoryFilter per category combined with a logical OR.
        /// </summary>
        public IList<Autodesk.Revit.DB.Element> GetElements()
        {
            if (this.ListCategory == null)
            {
                this.ListCategory = new List<BuiltInCategory>();
            }

            FilteredElementCollector collector = new FilteredElementCollector(ActiveDocument);
            IList<ElementFilter> filterList = new List<ElementFilter>();

            foreach (BuiltInCategory category in this.ListCategory)
            {
                filterList.Add(new ElementCategoryFilter(category));
            }
            return collector.WherePasses(new Autodesk.Revit.DB.LogicalOrFilter(filterList)).ToElements();
        }

        /// <summary>
        /// Appends one "name &gt; value" line per parameter for each element whose state is Ok,
        /// Copied or Other. Values come from GetValue, so a missing parameter prints an empty
        /// value.
        /// </summary>
        public void Dump(ref List<string> TextLines)
        {
            var els = GetElements();
            foreach( Autodesk.Revit.DB.Element e in els)
            {
                if (e != null)
                {
                    var state = State(e, true);
                    if (state == REXParameter.ParameterState.Ok ||
                            state == REXParameter.ParameterState.Copied ||
                            state == REXParameter.ParameterState.Other)
                    {
                        foreach (REXParameter param in Parameters)
                        {
                            var v = GetValue(e, param.Type);
                            TextLines.Add(GetParameterName(param.Name) + " > " + v);
                        }
                    }
                }
            }
        }
        

        /// <summary>
        /// Maps a parameter type to its GUID through ParameterId, using the ids AssignParameters
        /// took from the definition file, and looks the parameter up by that GUID.
        /// </summary>
        public Autodesk.Revit.DB.Parameter GetElementParameter(Autodesk.Revit.DB.Element Element, REXParameter.ParameterType Type)
		{
            System.Guid Id = ParameterId(Type);

			return GetElementParameter( Element, Id );
		}

        /// <summary>
        /// Any exception from get_Parameter is logged and turned into null, so callers see the same
        /// result as for an absent parameter.
        /// </summary>
        public Autodesk.Revit.DB.Parameter GetElementParameter(Autodesk.Revit.DB.Element Element, Guid Id)
		{
            try
            {

                return Element.get_Parameter(Id);
            }
            catch (Exception Ex)
            {
                REXLogger.Set("");

                REXLogger.Log(REXLogger.Level.ERROR, "REXParameters.GetElementParameter exception!:", Ex);
                return null;
            }
		}

        /// <summary>
        /// Reads the Group parameter of the project information and deserializes it into pairs of
        /// element id and UniqueId. Returns null when no document is open, the value is empty or
        /// null, or deserialization fails. The one-element array is the form that REXSerialization
        /// takes by ref.
        /// </summary>
        public Dictionary<int, string> LoadGeneratedElements(Autodesk.Revit.ApplicationServices.Application App)
		{
			if( App == null )
			{
				return null;
			}
			if( ActiveDocument == null )
			{
				return null;
            }

            Autodesk.Revit.DB.Element project = ActiveDocument.ProjectInformation;
			if( project != null )
			{
				String[] value = new String[ 1 ];
				value[ 0 ] = GetValue( project, REXParameter.ParameterType.Group );
				if( value[ 0 ] != null  && value[ 0 ] != "" )
				{
                    Dictionary<int, string> Elements = new Dictionary<int, string>();

					if( REXSerialization.LoadFromString( ref value, ref Elements ) )
					{
						return Elements;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Records every currently selected element as generated, merging it into the stored map
		/// through SaveGeneratedElements with verification on.
		/// </summary>
		public bool SaveGeneratedSelectedElements( Autodesk.Revit.ApplicationServices.Application App )
		{
			if( App == null )
			{
				return false;
			}
			if( ActiveDocument == null )
			{
				return false;
			}


			List<int> selectedElements = new List<int>( );

			foreach( Autodesk.Revit.DB.Element el in appUI.ActiveUIDocument.Selection.Elements )
			{
                selectedElements.Add(el.Id.IntegerValue);
			}

			return SaveGeneratedElements( App, selectedElements );
		}

		public bool SaveGeneratedElements( Autodesk.Revit.ApplicationServices.Application App, List<int> Elements )
		{
			return SaveGeneratedElements( App, Elements, true );
		}
		/// <summary>
		/// Merges Elements into the stored map. Each id's old entry is removed and re-added with
		/// the element's current UniqueId, and ids that no longer resolve are dropped. Example:
		/// stored {5: a} with Elements [5, 7], where 7 is deleted, gives {5: current UniqueId of
		/// 5}. The map is then serialized back into the Group parameter; the result is true only
		/// when both serialization and SetValue succeed.
		/// </summary>
		public bool SaveGeneratedElements( Autodesk.Revit.ApplicationServices.Application App, List<int> Elements, bool VerifyDeleted )
		{
			if( App == null )
			{
				return false;
			}
			if( ActiveDocument == null )
			{
				return false;
			}

			// Verification first drops entries whose element is gone or whose id now belongs to
			// another element, so those pairs are not written back.
			if( VerifyDeleted )
			{
				VerifyGeneratedElements( App );
			}

            Autodesk.Revit.DB.Element project = ActiveDocument.ProjectInformation;

            Dictionary<int, string> Stored = LoadGeneratedElements(App);
            if (Stored != null)
            {
                foreach (int id in Elements)
                {
                    // Removing before adding avoids the exception that Dictionary.Add raises on an
                    // existing key.
                    if (Stored.ContainsKey(id))
                    {
                        Stored.Remove(id);
                    }

                    ElementId eId = new ElementId(id);
                    Autodesk.Revit.DB.Element el = ActiveDocument.GetElement(eId);
                    if (el != null)
                    {
                        Stored.Add(id, el.UniqueId);
                    }

                }
            }
            else
            {
                Stored = new Dictionary<int, string>();

                foreach (int id in Elements)
                {
                    ElementId eId = new ElementId(id);
                    Autodesk.Revit.DB.Element el = ActiveDocument.GetElement(eId);
                    if (el != null)
                    {
                        Stored.Add(id, el.UniqueId);
                    }
                }
            }

			string[] value = new string[ 1 ];
			if( REXSerialization.SaveToString( ref value, ref Stored ) )
			{
				if( SetValue( project, REXParameter.ParameterType.Group, ref value[ 0 ] ) )
				{
					return true;
				}
			}

			return false;
		}

        /// <summary>
        /// Removes the given ids from the stored map without deleting the elements. Returns true
        /// only when at least one id was removed and the map was written back. If none matched,
        /// nothing is written and the result is false.
        /// </summary>
        public bool FreeGeneratedElements(Autodesk.Revit.ApplicationServices.Application App, List<int> Elements)
		{
			if( App == null )
			{
				return false;
			}
			if( ActiveDocument == null )
			{
				return false;
			}

            Dictionary<int, string> Stored = LoadGeneratedElements(App);
            if (Stored != null)
            {
                bool save = false;
                // Keys are copied first because a Dictionary cannot be changed while its Keys are
                // being enumerated.
                List<int> ids = new List<int>();
                foreach (int id in Stored.Keys)
                {
                    ids.Add(id);
                }
                foreach (int id in ids)
                {
                    if (Elements.Contains(id))
                    {
                        Stored.Remove(id);

                        if (!save)
                        {
                            save = true;
                        }
                    }
                }
                if (save)
                {
                    Autodesk.Revit.DB.Element project = ActiveDocument.ProjectInformation;
                    if (project != null)
                    {
                        string[] value = new string[1];
                        if (REXSerialization.SaveToString(ref value, ref Stored))
                        {
                            if (SetValue(project, REXParameter.ParameterType.Group, ref value[0]))
                            {
                                return true;
                            }
                        }
                    }
                }
            }

			return false;
		}

		public bool ClearGeneratedElements( Autodesk.Revit.ApplicationServices.Application App )
		{
			return ClearGeneratedElements( App, false );
		}
		/// <summary>
		/// Deletes generated elements from the document and from the stored map. With All, every
		/// stored element whose UniqueId still matches is deleted. Otherwise only selected elements
		/// recorded with a matching UniqueId are deleted. The UniqueId check stops an element that
		/// has reused a stored integer id from being deleted.
		/// </summary>
		public bool ClearGeneratedElements( Autodesk.Revit.ApplicationServices.Application App, bool All )
		{
			if( App == null )
			{
				return false;
			}
			if( ActiveDocument == null )
			{
				return false;
			}

			if( !All )
			{
				// Nothing selected means nothing to clear; this is reported as success without
				// loading the map.
				if( appUI.ActiveUIDocument.Selection == null ||
					appUI.ActiveUIDocument.Selection.Elements.Size == 0 )
				{
					return true;
				}
			}

			bool Save = false;

            Dictionary<int, string> Stored = LoadGeneratedElements(App);
			if( Stored != null )
			{
                List<int> Ids = new List<int>();
                foreach (int id in Stored.Keys)
				{
                    Ids.Add(id);
				}

				if( All )
				{

                    foreach (int i in Ids)
					{
						// A failure on one element skips it and leaves its entry in the map, so
						// the remaining entries are still processed.
						try
						{
							ElementId eId = new ElementId( i );
                            Autodesk.Revit.DB.Element el = ActiveDocument.GetElement(eId);
							if( el != null )
							{
                                // The id alone is not enough: only an element whose UniqueId
                                // equals the stored one is deleted.
                                if (el.UniqueId == Stored[i])
                                {
                                    ActiveDocument.Delete(el);
                                    Stored.Remove(i);

                                    if (!Save)
                                    {
                                        Save = true;
                                    }
                                }
							}
						}
						catch
						{
							continue;
						}
					}
				}
				else
				{
					// Only selection
					if( appUI.ActiveUIDocument.Selection != null )
					{
						string unique;
						foreach( Autodesk.Revit.DB.Element el in appUI.ActiveUIDocument.Selection.Elements )
						{
                            if (Stored.TryGetValue(el.Id.IntegerValue, out unique) && unique == el.UniqueId)
							{
								Stored.Remove( el.Id.IntegerValue );

								ActiveDocument.Delete( el );

								if( !Save )
								{
									Save = true;
								}
							}
						}
					}
				}


				// The map is written back only when something was removed.
				if( Save )
				{
                    Autodesk.Revit.DB.Element project = ActiveDocument.ProjectInformation;
					if( project != null )
					{
						string[] value = new string[ 1 ];
						if( REXSerialization.SaveToString( ref value, ref Stored ) )
						{
							if( SetValue( project, REXParameter.ParameterType.Group, ref value[ 0 ] ) )
							{
								return true;
							}
						}
					}
				}
			}

			return Save;
		}

		/// <summary>
		/// Prunes the stored map by dropping each entry whose id resolves to no element or to an
		/// element with a different UniqueId. Example: {5: a, 9: b}, where 9 is deleted and 5 still
		/// has UniqueId a, leaves {5: a}. The map is written back only if something was dropped.
		/// </summary>
		public bool VerifyGeneratedElements( Autodesk.Revit.ApplicationServices.Application App )
		{
			if( App == null )
			{
				return false;
			}
			if( ActiveDocument == null )
			{
				return false;
			}

			bool Save = false;

            Dictionary<int, string> Stored = LoadGeneratedElements(App);
            if (Stored != null)
			{
                List<int> Ids = new List<int>();
                foreach (int id in Stored.Keys)
				{
                    Ids.Add(id);
				}

                foreach (int id in Ids)
				{
					// A lookup that throws leaves that entry in place.
					try
					{
						ElementId eId = new ElementId( id );
                        Autodesk.Revit.DB.Element e = ActiveDocument.GetElement(eId);
						if( e == null )
						{
                            Stored.Remove(id);

							if( !Save )
							{
								Save = true;
							}

						}
						else
						{
                            if (e.UniqueId != Stored[id])
							{
                                Stored.Remove(id);

								if( !Save )
								{
									Save = true;
								}
							}
						}
					}
					catch
					{
						continue;
					}
				}
			}


			if( Save )
			{
                Autodesk.Revit.DB.Element project = ActiveDocument.ProjectInformation;
				if( project != null )
				{
					string[] value = new string[ 1 ];
                    if (REXSerialization.SaveToString(ref value, ref Stored))
					{
						if( SetValue( project, REXParameter.ParameterType.Group, ref value[ 0 ] ) )
						{
							return true;
						}
					}
				}
			}

			return Save;
		}


		/// <summary>
		/// Selects a parameter set and tests it, leaving that set active.
		/// </summary>
		protected bool ParametersBinded(bool Compatible)
		{
			UseParameters( Compatible );
			return ParametersBinded();
		}
		/// <summary>
		/// Tag on the project information is the marker that the active set is bound.
		/// </summary>
		protected bool ParametersBinded( )
		{
            Autodesk.Revit.DB.Element project = ActiveDocument.ProjectInformation;
			if( project != null && GetElementParameter( project, REXParameter.ParameterType.Tag ) != null )
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Loads both parameter sets in order, starting with the UseParameters(true) pass. Each
		/// pass points Revit at that set's file, opens it and copies definition GUIDs into the
		/// parameters. A failure in either pass returns false. On success DefFile is the second
		/// pass's file, and the false set is left active with the session still pointed at its file
		/// until EndSetup.
		/// </summary>
		private bool ReadParametersData( out DefinitionFile DefFile )
		{
			DefFile = null;

			for( byte i=0; i<2; i++ )
			{
				UseParameters( i == 0 );

				AssignRevitParametersFile( );

				DefFile = OpenDefinitionFile( );

				if( DefFile == null )
				{
					return false;
				}

				if( !AssignParameters( DefFile ) ) // Update REXParameter
				{
					return false;
				}
			}

			return true;
		}

		private void AssignRevitParametersFile( )
		{
            // Changes the session-wide shared parameters file; Setup saves the previous name
            // beforehand and EndSetup restores it.
            RevitApp.SharedParametersFilename = GetREXParamsPath();
		}
		private void RestoreRevitParametersFile( )
		{
            // Nothing is written back when the saved name is null or empty, so in that case the
            // add-in's path stays assigned.
            if (OldParametersFileVal != null &&
                OldParametersFileVal != "")
            {
                RevitApp.SharedParametersFilename = OldParametersFileVal;

                OldParametersFileVal = null;
            }
		}

		/// <summary>
		/// The path is the product configuration folder for Revit joined with the current or
		/// compatible file name, chosen by comparing Parameters with ParametersCurrent.
		/// </summary>
		private string GetREXParamsPath( )
		{
			REXEnvironment REXEnv = new REXEnvironment( REXConst.ENG_DedicatedVersionName );
			if( Parameters == ParametersCurrent )
			{
				return Path.Combine( REXEnv.GetPath( REXEnvironment.PathType.ProductConfPath, "Revit" ), FileREXParams );
			}
			return Path.Combine( REXEnv.GetPath( REXEnvironment.PathType.ProductConfPath, "Revit" ), FileREXParamsCompatible );
		}

		/// <summary>
		/// Opens the file Revit is currently pointed at only if it exists on disk. A missing file,
		/// or a null from OpenSharedParameterFile, is logged with its path and gives null, which
		/// ends Setup with false.
		/// </summary>
		private DefinitionFile OpenDefinitionFile( )
		{
            DefinitionFile f = null;
            if (File.Exists(RevitApp.SharedParametersFilename))
            {
                f = RevitApp.OpenSharedParameterFile();
            }
			if( f == null )
            {

                REXLogger.Log(REXLogger.Level.ERROR, "No parameters file!:" + RevitApp.SharedParametersFilename);
				return null;
			}

			return f;
		}

		/// <summary>
		/// Finds the group named for the active set, then gives each parameter the GUID of the
		/// definition whose name matches GetParameterName of it, ignoring case. Parameters with no
		/// matching definition keep their previous Id. A missing group returns false.
		/// </summary>
		private bool AssignParameters( DefinitionFile DefFile )
		{
			DefinitionGroup Group = null;
			string GroupName = GetParamsGroupName( );
			foreach( DefinitionGroup g in DefFile.Groups )
			{
				if( g.Name == GroupName )
				{
					Group = g;
					break;
				}
			}
			if( Group == null )
			{
				REXLogger.Log(REXLogger.Level.ERROR, "No REX group for parameters!:" + Group);
				return false;
			}


			// Enumerate definitions 
			foreach( ExternalDefinition def in Group.Definitions )
			{
				// assign REX parameter id
				foreach( REXParameter param in Parameters )
				{
					if( GetParameterName( param.Name ).ToLower( ) ==
						def.Name.ToLower( ) )
					{
						param.Id = def.GUID;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Builds a set from the document categories whose integer id appears in ListCategory and
		/// that allow bound parameters. The inner loop stops at the first match, so duplicate list
		/// entries add nothing, and a matching category that refuses bound parameters is skipped.
		/// Ids that match no document category are ignored.
		/// </summary>
		private CategorySet CreateCategories( List<BuiltInCategory> ListCategory )
		{
			CategorySet Categories = RevitApp.Create.NewCategorySet( );
			if( Categories == null )
			{
				REXLogger.Log(REXLogger.Level.ERROR, "Can't create categories!");
				return null;
			}

			Categories.Clear( );

			foreach( Category c in ActiveDocument.Settings.Categories )
			{
				foreach( BuiltInCategory bic in ListCategory )
				{
					int BICategory = (int)bic;

					if( c.Id.IntegerValue == BICategory)
					{
						if( !c.AllowsBoundParameters )
						{
							break;
						}
						Categories.Insert( c );
						break;
					}
				}
			}

			return Categories;
		}

		/// <summary>
		/// Every document category that allows bound parameters; Setup uses it when it receives no
		/// list, as in Exists.
		/// </summary>
		private CategorySet CreateAllCategories()
		{
			CategorySet Categories = RevitApp.Create.NewCategorySet( );
			if( Categories == null )
			{
				REXLogger.Log(REXLogger.Level.ERROR, "Can't create categories!");
				return null;
			}


			foreach( Category c in ActiveDocument.Settings.Categories )
			{
				if( c.AllowsBoundParameters )
				{
					Categories.Insert( c );
				}
			}

			return Categories;
		}

		/// <summary>
		/// Single-category form of CreateCategories, giving a set with at most one category.
		/// </summary>
		private CategorySet CreateCategories( Autodesk.Revit.DB.BuiltInCategory ItemCategory )
		{
			CategorySet Categories = RevitApp.Create.NewCategorySet( );
			if( Categories == null )
			{
				REXLogger.Log(REXLogger.Level.ERROR, "Can't create categories!");
				return null;
			}

			Categories.Clear( );

			foreach( Category c in ActiveDocument.Settings.Categories )
			{
				if( c.Id.IntegerValue == (int) ItemCategory )
				{
					if( !c.AllowsBoundParameters )
					{
						break;
					}
					Categories.Insert( c );
					break;
				}
			}

			return Categories;
		}

        /// <summary>
        /// Example: version name X gives REXParams.X.txt; a null or empty name gives REXParams.txt.
        /// </summary>
        private string GetParamsFileName(string VersionName)
        {
            String FileName;


            if (VersionName != "" && VersionName != null)
            {
                FileName = "REXParams." + VersionName + ".txt";
            }
            else
            {
                FileName = "REXParams.txt";
            }

            return FileName;
        }

        /// <summary>
        /// Example: version name X gives group Extensions.X; a null or empty name gives REX.
        /// AssignParameters, BindParameters and RemoveParameters look the group up by exactly this
        /// name.
        /// </summary>
        private string GetParamsGroupName(string VersionName)
        {
            String GroupName;

            if (VersionName != "" && VersionName != null)
            {
                GroupName = "Extensions." + VersionName;
            }
            else
            {
                GroupName = "REX";
            }

            return GroupName;
        }

        /// <summary>
        /// The group has to match the file chosen by GetREXParamsPath, so both make the same
        /// Parameters test.
        /// </summary>
        private string GetParamsGroupName()
        {
            if (Parameters == ParametersCurrent)
            {
                return GetParamsGroupName(REXConst.ENG_DedicatedVersionName);
            }
            else
            {
                return GetParamsGroupName(REXConst.ENG_DedicatedCompatibileVersionName);
            }
        }

		/// <summary>
		/// Before rebinding, copies every non-empty parameter value of each element in ListCategory
		/// into UpdateParametersCache, keyed by element id and then by parameter type. Elements
		/// with no values get no entry. Errors are logged, and values read before the error stay
		/// cached.
		/// </summary>
		private void StoreParametersData( )
		{
			if( ActiveDocument == null )
			{
				return;
			}
			int Count = 0;
			try
			{
				var els = GetElements();
                foreach (Autodesk.Revit.DB.Element e in els)
				{
					if( e != null )
					{
						if( UpdateParametersCache == null )
						{
							UpdateParametersCache = new Dictionary<int, Dictionary<REXParameter.ParameterType, string>>( );
						}
						Dictionary<REXParameter.ParameterType, string>	Data;
						Data = new Dictionary<REXParameter.ParameterType, string>( );
						for( int i=0; i<Parameters.Count; i++ )
						{
							string value = GetValue( e, Parameters[ i].Type );
							if( !String.IsNullOrEmpty( value ) )
							{
								Data.Add( Parameters[ i ].Type, value );
							}
						}

						if( Data.Count > 0 )
						{
							UpdateParametersCache.Add( e.Id.IntegerValue, Data );
						}

						Count++;
					}
				}
			}
			catch( Exception ex )
			{
				REXLogger.Log(REXLogger.Level.ERROR, "Error storing parameters data!", ex );
			}

			return;
		}
		/// <summary>
		/// Writes cached values back to the elements that still exist, then clears and drops the
		/// cache so the next update starts empty. A missing document returns early and keeps the
		/// cache.
		/// </summary>
		private void RestoreParametersData( )
		{
			try
			{
				if( UpdateParametersCache == null )
				{
					return;
				}
				if( ActiveDocument == null )
				{
					return;
				}

				foreach( int key in UpdateParametersCache.Keys )
				{
					ElementId eId = new ElementId( key );
                    Autodesk.Revit.DB.Element e = ActiveDocument.GetElement(eId);	
                    if (e != null)
					{
						Dictionary<REXParameter.ParameterType, string>	Data;
						Data = UpdateParametersCache[ key ];
						if( Data != null )
						{
							foreach( REXParameter.ParameterType type in Data.Keys )
							{
								string Value = Data[ type ];
								SetValue( e, type, ref Value );
							}
						}
					}
				}
			}
			catch( Exception ex )
			{
				REXLogger.Log(REXLogger.Level.ERROR, "Error restoring parameters data!", ex);
			}

			UpdateParametersCache.Clear( );
			UpdateParametersCache = null;

			return;
		}

		private void BindParameters( CategorySet Categories, DefinitionFile DefFile )
		{
			BindParameters( Categories, DefFile, false );
		}
		/// <summary>
		/// Finds the group for the active set and inserts an instance binding for each of its
		/// definitions onto Categories. With Update, each definition is removed and inserted again;
		/// element values are saved beforehand and written back afterwards. SaveParametersVersion
		/// is called once the loop ends. A failure on one definition is logged and the rest
		/// continue.
		/// </summary>
		private void BindParameters( CategorySet Categories, DefinitionFile DefFile, bool Update )
		{
			DefinitionGroup Group = null;			
			string GroupName = GetParamsGroupName( );
			foreach( DefinitionGroup g in DefFile.Groups )
			{
				if( g.Name == GroupName )
				{
					Group = g;
					break;
				}
			}
			if( Group == null )
			{
                REXLogger.Log(REXLogger.Level.ERROR, "No REX group for parameters!:" + Group);
				return;
			}

			// The length passed is the definition count minus one, while OnStepBinding fires once
			// per definition.
			OnStartBinding( Group.Definitions.Size - 1 );

			try
			{
				if( Update )
				{
					StoreParametersData( );
				}

				BindingMap Map = ActiveDocument.ParameterBindings;
				if( Map != null )
				{
					// One binding object is shared by all definitions, so each gets the same
					// categories.
					InstanceBinding Binding = RevitApp.Create.NewInstanceBinding( Categories );
					if( Binding != null )
					{
						foreach( ExternalDefinition def in Group.Definitions )
						{
							OnStepBinding( );

							if( Update )
							{
								Map.Remove( def );
							}

							ExternalDefinition oDef = def;
							if( oDef != null )
							{
								try
								{
									Map.Insert( def, Binding);
								}
								catch( Exception ex )
								{
									REXLogger.Log(REXLogger.Level.ERROR, "Error binding parameter!:" + def.Name, ex);
								}
								if (oDef.Name == "")
								{
									REXLogger.Log(REXLogger.Level.ERROR, "Error binding parameter!:" + def.Name);
								}
							}
							else
							{
								REXLogger.Log(REXLogger.Level.ERROR, "Error binding parameter! Null definition.");
							}
						}
					}
				}

				if( Update )
				{
					RestoreParametersData( );
				}

				SaveParametersVersion( );
			}
			catch (Exception ex)
			{
				REXLogger.Log(REXLogger.Level.ERROR, "Error binding parameters!", ex);
			}

			// Called after the try block, so listeners get End even when binding threw; a missing
			// group returns before Start.
			OnEndBinding( );
		}

		/// <summary>
		/// Unbinds every definition of the active set's group from the document, with the same
		/// progress hooks as binding. An exception stops the loop and is logged.
		/// </summary>
		private void RemoveParameters( CategorySet Categories, DefinitionFile DefFile )
		{
			DefinitionGroup Group = null;
			
			string GroupName = GetParamsGroupName( );
			foreach( DefinitionGroup g in DefFile.Groups )
			{
				if( g.Name == GroupName )
				{
					Group = g;
					break;
				}
			}
			if( Group == null )
			{
				REXLogger.Log(REXLogger.Level.ERROR, "No REX group for parameters!:" + Group);
				return;
			}

			OnStartBinding( Group.Definitions.Size - 1);

			try
			{
				BindingMap Map = ActiveDocument.ParameterBindings;
				if( Map != null )
				{
					InstanceBinding Binding = RevitApp.Create.NewInstanceBinding( Categories );
					if( Binding != null )
					{
						foreach( ExternalDefinition def in Group.Definitions )
						{
							OnStepBinding( );

							Map.Remove( def );
						}
					}
				}
			}
			catch (Exception ex)
			{
				REXLogger.Log(REXLogger.Level.ERROR, "Error removing parameters!", ex);
			}

			OnEndBinding( );
		}

		/// <summary>
		/// Hands the preferences to a Revit preferences handler built on AppRef and raises
		/// PreferencesChanged on it. The result is true whatever the handler does.
		/// </summary>
		public bool RegionalSettingsChanged( IREXPreferences2 preferences )
		{
			REXRevitPreferencesParameters Param = new REXRevitPreferencesParameters();
			Param.Set( AppRef, preferences );

            REXManagerEventArgs e = new REXManagerEventArgs();
            e.Type = REXManagerEventType.PreferencesChanged;
			Param.HandleManagerEvent( ref e );

			return true;
		}

		/// <summary>
		/// Same as RegionalSettingsChanged, but raises PreferencesLoad.
		/// </summary>
		public bool RegionalSettingsLoad( IREXPreferences2 preferences )
		{
			REXRevitPreferencesParameters Param = new REXRevitPreferencesParameters();
			Param.Set( AppRef, preferences );

            REXManagerEventArgs e = new REXManagerEventArgs();
            e.Type = REXManagerEventType.PreferencesLoad;
			Param.HandleManagerEvent( ref e );

			return true;
		}

		/// <summary>
		/// Overridable entry points: the base versions map load to PreferencesLoad and save to
		/// PreferencesChanged.
		/// </summary>
		public virtual bool LoadRegionalSettings( IREXPreferences2 preferences )
		{
			return RegionalSettingsLoad( preferences );
		}

		public virtual bool SaveRegionalSettings( IREXPreferences2 preferences )
		{
			return RegionalSettingsChanged( preferences );
		}

		/// <summary>
		/// Progress hooks for BindParameters and RemoveParameters, empty here for subclasses to
		/// override. Length is the definition count minus one.
		/// </summary>
		public virtual void OnStartBinding( int Length )
		{ }

		public virtual void OnStepBinding( )
		{ }

		public virtual void OnEndBinding( )
		{ }
	}
}
