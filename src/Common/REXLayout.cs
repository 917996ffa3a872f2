// REXLayout.cs
// ------------

using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows.Forms;
using System.Drawing;

using REX.Controls;
using REX.Controls.Forms;

using REXCRexToolbox = REX.Controls.Forms.CREXToolbox;
using REXHostToolbox = REX.Controls.Forms.CREXToolbox.HostToolbox;

namespace REX.Common
{
	/// <summary>
	/// Keeps an ordered list of layout items and builds the toolbox from it, so that picking an
	/// entry switches the controls shown by the REXUI it holds. Group items become toolbox tabs and
	/// the other visible items become entries, either in the tab whose name matches their GroupName
	/// or at the top level. Selecting an entry saves the previous item through RememberControl and
	/// shows the new one through SetupControl, each with the item's options ORed with ConstOptions.
	/// During a rebuild, DisableEvents is set so that toolbox selection callbacks are ignored, and
	/// setup is called directly once the rebuild is done.
	/// </summary>
	public class REXLayout
	{
		/// <summary>
		/// UI the toolbox, image list and controls come from; it is set once in the constructor and
		/// every method dereferences it without a null check.
		/// </summary>
		private REXUI UIRef;
		/// <summary>
		/// Item shown now; ToolboxSetup replaces it with the first Layout-type item when it is null
		/// or no longer in LayoutItems.
		/// </summary>
		private REXLayoutItem CurrentLayoutItem;
		/// <summary>
		/// Options given to SetupControl when the rebuilt toolbox has neither items nor tabs.
		/// </summary>
		private long DefaultOptionsFlags;
		/// <summary>
		/// ORed into each item's Options on select, deselect, size calculation and GetAllOptions.
		/// </summary>
		private long ConstOptionsFlags;
		/// <summary>
		/// True only while ToolboxSetup selects items itself, so ToolboxSelect and ToolboxDeSelect
		/// return at once.
		/// </summary>
		private bool DisableEventsVal;
		private long CommandsOptionsFlags;

		/// <summary>
		/// List order is toolbox order, and a group must come before its members, because members
		/// look up tabs already added in the same pass.
		/// </summary>
		private List<REXLayoutItem> LayoutItems=new List<REXLayoutItem>();
		public REXLayout(REXUI UI)
		{
			UIRef=UI;
			DefaultOptionsFlags=641L;
			ConstOptionsFlags=0;
			DisableEventsVal=false;
			CommandsOptionsFlags=0;
		}
		/// <summary>
		/// Disposes each item's Dialog and View, then the UI's main control and form, and sets
		/// every reference to null so a second call skips them; the item list itself is kept.
		/// </summary>
		public void DisposeControls()
		{
			for (int i=0;i<Count;i++)
			{
				if(LayoutItems[i].Dialog!=null)
				{
					LayoutItems[i].Dialog.Dispose();
					LayoutItems[i].Dialog=null;
				}
				if(LayoutItems[i].View!=null)
				{
					LayoutItems[i].View.Dispose();
					LayoutItems[i].View=null;
				}
			}
			if(UIRef.MainControl!=null)
			{
				UIRef.MainControl.Dispose();
				UIRef.MainControl=null;
			}
			if(UIRef.MainForm!=null)
			{
				UIRef.MainForm.Dispose();
				UIRef.MainForm=null;
			}
		}
		/// <summary>
		/// Empties the list only: no control is disposed and the current item stays set until the
		/// next ToolboxSetup replaces it.
		/// </summary>
		public void Clear()
		{
			LayoutItems.Clear();
		}
		
		public long DefaultOptions
		{
			get
			{
				return DefaultOptionsFlags;
			}
			set
			{
				DefaultOptionsFlags=value;
			}

		}
		public long ConstOptions
		{
			get
			{
				return ConstOptionsFlags;
			}
			set
			{
				ConstOptionsFlags=value;
			}
		}
		/// <summary>
		/// Same storage as ConstOptions, seen as the REXUI.SetupOptions enum through a plain cast.
		/// </summary>
		public REXUI.SetupOptions ConstOptionsByEnum
		{
			get
			{
				return (REXUI.SetupOptions)ConstOptionsFlags;
			}
			set
			{
				ConstOptionsFlags=(long)value;
			}
		}
		public long CommandsOptions
		{
			get
			{
				return CommandsOptionsFlags;
			}
			set
			{
				CommandsOptionsFlags=value;
			}
		}
		public REXUI.CommandOptions CommandsOptionsByEnum
		{
			get
			{
				return (REXUI.CommandOptions)CommandsOptionsFlags;
			}
			set
			{
				CommandsOptionsFlags=(long)value;
			}
		}

		/// <summary>
		/// Each AddLayout_ method appends a Layout-type item with a fixed options value chosen by
		/// the method, and hands Dialog and View to the item's two control slots.
		/// </summary>
		public void AddLayout_Dialog(string Name,string GroupName,string Description,Control Dialog,Image LayoutImage)
		{
			LayoutItems.Add(new REXLayoutItem(REXLayoutItem.LayoutType.Layout,
											Name,GroupName,Description,
											2L,Dialog,null,LayoutImage));
		}
		public void AddLayout_Dialog_Menu(string Name,string GroupName,string Description,Control Dialog,Image LayoutImage)
		{
			LayoutItems.Add(new REXLayoutItem(REXLayoutItem.LayoutType.Layout,
											Name,GroupName,Description,
											66L,Dialog,null,LayoutImage));
			
		}
		public void AddLayout_Dialog_ToolBarMenu_ToolBar(string Name,string GroupName,string Description,Control Dialog,Image LayoutImage)
		{
			LayoutItems.Add(new REXLayoutItem(REXLayoutItem.LayoutType.Layout,
											Name,GroupName,Description,
											642L,Dialog,null,LayoutImage));
			
		}

		public void AddLayout_OptionsList_Menu_RightDialog(string Name,string GroupName,string Description,Control Dialog,Image LayoutImage)
		{
			LayoutItems.Add(new REXLayoutItem(REXLayoutItem.LayoutType.Layout,
											Name,GroupName,Description,
											67L,Dialog,null,LayoutImage));
		}
		public void AddLayout_OptionsList_Menu_RightDialogAndViewOnTabs(string Name,string GroupName,string Description,Control Dialog,Control View,Image LayoutImage)
		{
			LayoutItems.Add(new REXLayoutItem(REXLayoutItem.LayoutType.Layout,
											Name,GroupName,Description,
											71L,Dialog,View,LayoutImage));
		}
		public void AddLayout_OptionsList_Menu_RightDialogAndViewAndHtmlNoteOnTabs(string Name,string GroupName,string Description,Control Dialog,Control View,Image LayoutImage)
		{
			LayoutItems.Add(new REXLayoutItem(REXLayoutItem.LayoutType.Layout,
											Name,GroupName,Description,
											79L,Dialog,View,LayoutImage));
		}
		/// <summary>
		/// BottomDialog goes into the constructor's first control slot and Dialog into the second,
		/// the one other methods fill with View, so size calculation measures BottomDialog as the
		/// item's Dialog.
		/// </summary>
		public void AddLayout_OptionsList_Menu_BottomDialog_RightDialog(string Name,string GroupName,string Description,Control Dialog,Control BottomDialog,Image LayoutImage)
		{
			LayoutItems.Add(new REXLayoutItem(REXLayoutItem.LayoutType.Layout,
											Name,GroupName,Description,
											85L,BottomDialog,Dialog,LayoutImage));
		}
		public void AddLayout_OptionsList_Menu_BottomDialog_RightDialogAndHtmlNoteOnTabs(string Name,string GroupName,string Description,Control Dialog,Control BottomDialog,Image LayoutImage)
		{
			LayoutItems.Add(new REXLayoutItem(REXLayoutItem.LayoutType.Layout,
											Name,GroupName,Description,
											93L,BottomDialog,Dialog,LayoutImage));
		}
		public void AddLayout_OptionsList_ToolBarMenu_ToolBar_RightDialog(string Name,string GroupName,string Description,Control Dialog,Image LayoutImage)
		{
			LayoutItems.Add(new REXLayoutItem(REXLayoutItem.LayoutType.Layout,
											Name,GroupName,Description,
											643L,Dialog,null,LayoutImage));
		}
		public void AddLayout_OptionsList_ToolBarMenu_ToolBar_RightDialogAndViewOnTabs(string Name,string GroupName,string Description,Control Dialog,Control View,Image LayoutImage)
		{
			LayoutItems.Add(new REXLayoutItem(REXLayoutItem.LayoutType.Layout,
											Name,GroupName,Description,
											647L,Dialog,View,LayoutImage));
		}
		public void AddLayout_OptionsList_ToolBarMenu_ToolBar_BottomDialog_RightDialog(string Name,string GroupName,string Description,Control Dialog,Control BottomDialog,Image LayoutImage)
		{
			LayoutItems.Add(new REXLayoutItem(REXLayoutItem.LayoutType.Layout,
											Name,GroupName,Description,
											661L,BottomDialog,Dialog,LayoutImage));
		}
		public void AddLayout_OptionsList_ToolBarMenu_ToolBar_BottomDialog_RightDialogAndHtmlNoteOnTabs(string Name,string GroupName,string Description,Control BottomDialog,Control Dialog,Image LayoutImage)
		{
			LayoutItems.Add(new REXLayoutItem(REXLayoutItem.LayoutType.Layout,
											Name,GroupName,Description,
											669L,BottomDialog,Dialog,LayoutImage));
		}

		/// <summary>
		/// Linear search by exact name, so it returns the first match or -1.
		/// </summary>
		public int GetLayoutIndex(string LayoutName)
		{
			for (int i=0;i<LayoutItems.Count;i++)
			{
				if(LayoutItems[i].Name==LayoutName)
				{
					return i;
				}
			}
			return -1;
		}
		/// <summary>
		/// Inserts after the named item when that item is not the last, and appends otherwise; with
		/// A,B,C and "B" found at 1 the item goes to index 2, while with "C" or an unknown name it
		/// is appended.
		/// </summary>
		public void AddLayout(REXLayoutItem LayoutItem,string PreviousLayoutName)
		{
			int i=GetLayoutIndex(PreviousLayoutName);
			if(i>=0 && i<LayoutItems.Count-1)
			{
				LayoutItems.Insert(i+1,LayoutItem);
			}
			else
			{
				AddLayout(LayoutItem);
			}
		}
		/// <summary>
		/// Inserts at PreviousLayoutIndex+1, so -1 puts the item first, and an index past Count-1
		/// makes List.Insert throw ArgumentOutOfRangeException.
		/// </summary>
		public void AddLayout(REXLayoutItem LayoutItem,int PreviousLayoutIndex)
		{
			LayoutItems.Insert(PreviousLayoutIndex+1,LayoutItem);
		}
		public void InsertLayout(REXLayoutItem LayoutItem,int Index)
		{
			LayoutItems.Insert(Index,LayoutItem);
		}
		public void AddLayout(REXLayoutItem LayoutItem)
		{
			LayoutItems.Add(LayoutItem);
		}
		/// <summary>
		/// Rebuilds the whole toolbox from the current list.
		/// </summary>
		public void ToolboxUpdate()
		{
			ToolboxSetup();
		}

		/// <summary>
		/// Any exception from Select is discarded, so a failed selection does not stop the rebuild
		/// or the name search.
		/// </summary>
		private void SelectToolboxItem(REXCRexToolbox.Toolbox.Item item)
		{
			try
			{
				item.Select();
			}
			catch
			{

			}
		}
		/// <summary>
		/// Clears and restyles the toolbox, rebuilds tabs and entries from LayoutItems, selects an
		/// entry without firing the selection callbacks, and then shows that entry's controls.
		/// </summary>
		public void ToolboxSetup()
		{
			REXHostToolbox Toolbox=UIRef.GetToolbox();

			if(Toolbox==null)
			{
				return;
			}


			// Layout stays suspended until ResumeLayout near the end, after all tabs and entries
			// are added.
			Toolbox.SuspendLayout();
			Toolbox.TabStop=true;

			// Categories and items are removed first, so repeated calls rebuild instead of adding
			// duplicates.
			Toolbox.Categories.Clear();
			Toolbox.Items.Clear();

			Toolbox.ShowAll=true;

			Toolbox.ShowPointer=false;
				
			Toolbox.AllowTabsActions=false;
				
			Toolbox.AllowToolboxItems=true;

			Toolbox.DrawCollapsedIcon=false;
				
			Toolbox.DrawTabLevel=false;
				
			Toolbox.DrawTabUnderline=REXCRexToolbox.Toolbox.ColorStyle.None;
				
			Toolbox.ItemHeight=34;

			Toolbox.TabHeight=34;
				
			Toolbox.TabFont=new System.Drawing.Font("Tahoma",9.0F,System.Drawing.FontStyle.Bold,System.Drawing.GraphicsUnit.Point);
					
			Toolbox.Font=new System.Drawing.Font("Tahoma",8.0F,System.Drawing.FontStyle.Regular,System.Drawing.GraphicsUnit.Point);
			

			Toolbox.BackColorGradientEnd=System.Drawing.SystemColors.Window;

			Toolbox.BackColorGradientStart=System.Drawing.SystemColors.Window;
				
			Toolbox.ItemHoverColor=System.Drawing.Color.FromArgb(((System.Byte)(226)), ((System.Byte)(233)), ((System.Byte)(245)));
			Toolbox.ItemHoverColorBottom=System.Drawing.Color.FromArgb(((System.Byte)(181)), ((System.Byte)(197)), ((System.Byte)(255)));
				
			Toolbox.ItemSelectColor=System.Drawing.Color.FromArgb(((System.Byte)(240)), ((System.Byte)(240)), ((System.Byte)(240)));
			Toolbox.ItemSelectColorBottom=System.Drawing.Color.FromArgb(((System.Byte)(220)), ((System.Byte)(220)), ((System.Byte)(220)));

			Toolbox.ItemSelectHoverColor=Toolbox.ItemSelectColor;
			Toolbox.ItemSelectHoverColorBottom=Toolbox.ItemSelectColorBottom;

			Toolbox.ItemSelectHoverColorBottom=Toolbox.ItemSelectColorBottom;

			Toolbox.TabColorStyle=REXCRexToolbox.Toolbox.ColorStyle.Custom2;
			Toolbox.TabSelectColorBottom=Color.Lavender;

			// Border colour is 80 percent of each system control colour channel, truncated;
			// 240,240,240 gives 192,192,192.
			Toolbox.ItemSelectBorderColor=Color.FromArgb((int)(SystemColors.Control.R*0.8),(int)(SystemColors.Control.G*0.8),(int)(SystemColors.Control.B*0.8));
			Toolbox.BorderColor=Toolbox.ItemSelectBorderColor;



			long AllOptions;
			System.Drawing.Size AllControlsSize;
			System.Drawing.Size AllBottomControlsSize;
			// Options are ORed over all items here; they decide below whether the form is sized to
			// fit.
			CalculateMainControlSize(out AllControlsSize,out AllBottomControlsSize,out AllOptions);

			if(Count>0)
			{
				// A removed or missing current item is replaced by the first Layout-type item; if
				// none exists, it is left as it is.
				if(!LayoutItems.Contains(CurrentLayoutItem) || CurrentLayoutItem==null)
				{
					foreach(REXLayoutItem LI in LayoutItems)
					{
						if(LI.Type==REXLayoutItem.LayoutType.Layout)
						{
							CurrentLayoutItem=LI;
							break;
						}
					}
				}
			}

			ImageList il;
			
			
			for (int i = 0; i < Count; i++)
			{
				// Hidden items are skipped in both branches, so a hidden group has no tab, and its
				// members go to the top level.
				if(LayoutItems[i].Type==REXLayoutItem.LayoutType.Group && LayoutItems[i].Visible)
				{
					REXCRexToolbox.Toolbox.Tab Tab=new REXCRexToolbox.Toolbox.Tab();

					Tab.Text=LayoutItems[i].Description;
					Tab.Name=LayoutItems[i].Name;
					Tab.Tag=LayoutItems[i];

					Tab.Items.Clear();

					Tab.AllowDelete=false;

					Tab.Opened=true;

					Toolbox.Categories.Add(Tab);
					
				}
				else if(LayoutItems[i].Visible)
				{
					REXCRexToolbox.Toolbox.Tab Tab;
					REXCRexToolbox.Toolbox.Item TabItem;

					Tab=null;
					TabItem=new REXCRexToolbox.Toolbox.Item();
					TabItem.Text=LayoutItems[i].Description;
					TabItem.Name=LayoutItems[i].Name;

					// Only tabs added earlier in this loop can match, and an empty GroupName or an
					// unmatched one puts the entry at the top level.
					if(LayoutItems[i].GroupName!="")
					{
						foreach(REXCRexToolbox.Toolbox.Tab CurrTab in Toolbox.Categories)
						{
							if(CurrTab.Name==LayoutItems[i].GroupName)
							{
								Tab=CurrTab;
								break;
							}
						}
					}

					if(LayoutItems[i].ImageIndex!=-1)
					{
						il=UIRef.GetImageListLarge();
						if(il!=null)
						{
							TabItem.Image=il.Images[LayoutItems[i].ImageIndex];
						}
					}
					// LayoutImage, when present, replaces the image taken from the large image
					// list.
					if(LayoutItems[i].LayoutImage!=null)
					{
						TabItem.Image=LayoutItems[i].LayoutImage;
					}

					// The tag is how the selection callbacks and GetLayoutItem get the item back
					// from an entry.
					TabItem.Tag=LayoutItems[i];

					if(Tab==null)
					{
						Toolbox.Items.Add(TabItem);
					}
					else
					{
						Tab.Items.Add(TabItem);
					}
				}

			}
			//This flag stop ToolboxSelect call
			DisableEventsVal=true;
			{
				if(Toolbox.Items.Count>0 || Toolbox.Categories.Count>0)
				{
					//This is fix for crash Select not created object
					REXCRexToolbox.Toolbox.Item ItemToSelect=null;

					//Select last item
					if(CurrentLayoutItem!=null)
					{
						ItemToSelect=ToolboxGetItem(CurrentLayoutItem.Name);
						SelectToolboxItem(ItemToSelect);
					}

					//If this is first creating we not have any selected then select first item
					if(ItemToSelect==null)
					{
						//Select first item
						if(Toolbox.Items.Count==0)
						{
							//Select first option from first group

							foreach(REXCRexToolbox.Toolbox.Tab t in Toolbox.Categories)
							{
								if(t.Items.Count>0)
								{
									SelectToolboxItem(t.Items[0]);
									ItemToSelect=t.Items[0];
									t.Opened=true;
									break;
								}
							}

						}
						else
						{
							SelectToolboxItem(Toolbox.Items[0]);
							ItemToSelect=Toolbox.Items[0];
						}
					}
					if(ItemToSelect!=null)//Because above is if !=null
					{
						REXLayoutItem LI=(REXLayoutItem)ItemToSelect.Tag;
						if(LI!=null)
						{
							// With callbacks off, the chosen item is shown here directly; Select
							// is not called, so CurrentLayoutItem is not changed by the fallback
							// choice.
							UIRef.SetupControl(LI.Options | ConstOptions,LI);
						}
					}
				}
				else
				{
					// A toolbox with neither entries nor tabs falls back to DefaultOptions with no
					// item.
					UIRef.SetupControl(DefaultOptions);
				}

				
				
				// Form is resized only when some item or ConstOptions has the AutoSizeForm flag.
				if((AllOptions & (long)REXUI.SetupOptions.AutoSizeForm)!=0)
				{
					UIRef.SetFormSize(AllControlsSize,AllBottomControlsSize,AllOptions);
				}
			
				Toolbox.ResumeLayout();
			}
			DisableEventsVal=false;
		}
		/// <summary>
		/// Returns the largest width and height, each found on its own, over visible non-group
		/// items, with their dialogs split between the main size and the bottom size according to
		/// DialogBottom.
		/// </summary>
		public void CalculateMainControlSize(out Size AllControlsSize,out Size AllBottomControlsSize,out long SumOptions)
		{
			/*Must read AllXX data from dialogs - this is not need to be exact
				becouse is used only to setup default size of form*/
			SumOptions=ConstOptions;
			AllControlsSize=new Size(0,0);
			AllBottomControlsSize=new Size(0,0);
			for (int i=0;i<Count;i++)
			{
				REXLayoutItem LI=LayoutItems[i];
				// SumOptions grows as the loop runs, including over groups and hidden items, so
				// once DialogBottom appears in ConstOptions or an earlier item, every later dialog
				// counts as a bottom dialog.
				SumOptions|=LI.Options;
				if(LI.Type!=REXLayoutItem.LayoutType.Group && LayoutItems[i].Visible)
				{
					Control[] Ctrls=new Control[2];

					//1 - Control (dialog) on right side
					if((SumOptions & (long)REXUI.SetupOptions.DialogBottom)==0)
					{
						Ctrls[0]=LI.Dialog;
					}
					else if((LI.Options & (long)REXUI.SetupOptions.DialogBottom)!=0 ||
							(SumOptions & (long)REXUI.SetupOptions.DialogBottom)!=0)
					{
						if(LI.Dialog!=null)
						{
							if(LI.Dialog.Height>AllBottomControlsSize.Height)
							{
								AllBottomControlsSize.Height=LI.Dialog.Height;
							}
							if(LI.Dialog.Width>AllBottomControlsSize.Width)
							{
								AllBottomControlsSize.Width=LI.Dialog.Width;
							}
						}
					}
					else
					{
						Ctrls[0]=null;
					}

					//2 - Control (dialog/view) on TabRightDialog side
					Ctrls[1]=LI.View;

					//Calculate maximum size from lit of controls
					for (int j=0;j<Ctrls.Length;j++)
					{
						if(Ctrls[j]!=null)
						{
							if(Ctrls[j].Height>AllControlsSize.Height)
							{
								AllControlsSize.Height=Ctrls[j].Height;
							}
							if(Ctrls[j].Width>AllControlsSize.Width)
							{
								AllControlsSize.Width=Ctrls[j].Width;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Toolbox callback: it deselects the current item, shows the tagged one, and moves focus
		/// back to the toolbox; during ToolboxSetup it does nothing.
		/// </summary>
		public void ToolboxSelect(REXCRexToolbox.Toolbox.Item TBI)
		{
			if(DisableEvents)
			{
				return;
			}
			REXLayoutItem LI=(REXLayoutItem)TBI.Tag;
			Select(LI);
			TBI.Toolbox.Focus();
		}
		public void ToolboxDeSelect(REXCRexToolbox.Toolbox.Item TBI)
		{
			if(DisableEvents)
			{
				return;
			}
			REXLayoutItem LI=(REXLayoutItem)TBI.Tag;
			DeSelect(LI);
		}
		/// <summary>
		/// Cast of the tag; an entry added by ToolboxSetup always carries its REXLayoutItem.
		/// </summary>
		public REXLayoutItem GetLayoutItem(REXCRexToolbox.Toolbox.Item TBI)
		{
			return (REXLayoutItem)TBI.Tag;
		}
		public void Select(REXCRexToolbox.Toolbox.Item TBI)
		{
			ToolboxSelect(TBI);
		}
		public void DeSelect(REXCRexToolbox.Toolbox.Item TBI)
		{
			ToolboxDeSelect(TBI);
		}

		/// <summary>
		/// Null and empty names count as equal; otherwise it is an ordinal string comparison.
		/// </summary>
		private bool CompareNames(string Name1,string Name2)
		{
			if(String.IsNullOrEmpty(Name1) && String.IsNullOrEmpty(Name2))
			{
				return true;
			}

			return Name1==Name2;
		}

		/// <summary>
		/// Does nothing when the named item is already current; otherwise it switches items and
		/// then selects each toolbox entry with that name, searching tabs and then top-level
		/// entries.
		/// </summary>
		public void ToolboxSelectLayout(string Name)
		{
			REXHostToolbox Toolbox=UIRef.GetToolbox();

			if(Toolbox==null)
			{
				return ;
			}

			if(Current==null || Current.Name!=Name)
			{
				// Current is a REXLayoutItem, so this is the REXLayoutItem overload, which saves
				// the current item's controls.
				DeSelect(Current);
				// An unknown name makes GetItem return null, so the current item is deselected and
				// Current becomes null.
				Select(GetItem(Name));

				//Select toolbox item
				foreach (REXCRexToolbox.Toolbox.Tab t in Toolbox.Categories)
				{
					foreach (REXCRexToolbox.Toolbox.Item i in t.Items)
					{
						if(CompareNames(i.Name,Name))
						{
							SelectToolboxItem(i);
						}
					}
				}
				foreach (REXCRexToolbox.Toolbox.Item i in Toolbox.Items)
				{
					if(CompareNames(i.Name, Name))
					{
						SelectToolboxItem(i);
					}
				}
			}
		}
		public void ToolboxRemoveLayout(string Name)
		{
			REXHostToolbox Toolbox=UIRef.GetToolbox();

			if(Toolbox==null)
			{
				return ;
			}

			// The loops run over copies, since the matching items are removed from the lists.
			foreach (REXCRexToolbox.Toolbox.Tab t in Toolbox.Categories)
			{
				foreach (REXCRexToolbox.Toolbox.Item i in t.Items.Cast<REXCRexToolbox.Toolbox.Item>().ToList())
				{
					if(CompareNames(i.Name, Name))
					{
						t.Items.Remove(i);
					}
				}
			}
			foreach (REXCRexToolbox.Toolbox.Item i in Toolbox.Items.Cast<REXCRexToolbox.Toolbox.Item>().ToList())
			{
				if(CompareNames(i.Name, Name))
				{
					Toolbox.Items.Remove(i);
				}
			}
		}
		/// <summary>
		/// Returns the first entry with the name, searching tab entries before top-level ones; it
		/// returns null when nothing matches or there is no toolbox.
		/// </summary>
		public REXCRexToolbox.Toolbox.Item ToolboxGetItem(string Name)
		{
			REXHostToolbox Toolbox=UIRef.GetToolbox();

			if(Toolbox==null)
			{
				return null;
			}

			foreach (REXCRexToolbox.Toolbox.Tab t in Toolbox.Categories)
			{
				foreach (REXCRexToolbox.Toolbox.Item i in t.Items)
				{
					if(CompareNames(i.Name,Name))
					{
						return i;
					}
				}
			}
			foreach (REXCRexToolbox.Toolbox.Item i in Toolbox.Items)
			{
				if(CompareNames(i.Name,Name))
				{
					return i;
				}
			}
			return null;
		}
		/// <summary>
		/// Rebuilds only a toolbox that exists and is visible.
		/// </summary>
		public void Update()
		{
			REXHostToolbox Toolbox=UIRef.GetToolbox();

			if(Toolbox!=null && Toolbox.Visible)
			{
				ToolboxUpdate();
			}
		}
		/// <summary>
		/// ORs ConstOptions with the options of every item, groups and hidden items included; with
		/// no items it returns ConstOptions.
		/// </summary>
		public long GetAllOptions()
		{
			long RemOptions=ConstOptions;
			for (int i=0;i<Count;i++)
			{
				REXLayoutItem LI=LayoutItems[i];
				RemOptions |= LI.Options;
			}
			return RemOptions;
		}
		/// <summary>
		/// Setup builds the toolbox if one exists, and Update builds it again when it is visible.
		/// </summary>
		public void Setup()
		{
			REXHostToolbox Toolbox=UIRef.GetToolbox();
			if(Toolbox!=null)
			{
				ToolboxSetup();
			}
			Update();
		}
		public void SelectLayout(string Name)
		{
			REXHostToolbox Toolbox=UIRef.GetToolbox();
			if(Toolbox!=null)
			{
				ToolboxSelectLayout(Name);
			}
		}
		/// <summary>
		/// Only the first list item with the name is removed, but every toolbox entry with it is
		/// removed; CurrentLayoutItem is not cleared here, and the next ToolboxSetup replaces it.
		/// </summary>
		public void RemoveLayout(string Name)
		{
			for (int i=0;i<Count;i++)
			{
				if(LayoutItems[i].Name==Name)
				{
					LayoutItems.RemoveAt(i);
					break;
				}
			}
			REXHostToolbox Toolbox=UIRef.GetToolbox();
			if(Toolbox!=null)
			{
				ToolboxRemoveLayout(Name);
			}
		}
		/// <summary>
		/// Saves the current item before showing the new one; passing null only saves the old one
		/// and leaves no item current.
		/// </summary>
		public void Select(REXLayoutItem LI)
		{
			if(CurrentLayoutItem!=null)
			{
				DeSelect(CurrentLayoutItem);
			}
			if(LI!=null)
			{
				UIRef.SetupControl(LI.Options | ConstOptions,LI);
			}
			CurrentLayoutItem=LI;
		}
		/// <summary>
		/// Hands the item and its combined options to RememberControl; null is ignored.
		/// </summary>
		public void DeSelect(REXLayoutItem LI)
		{
			if(LI!=null)
			{
				UIRef.RememberControl(LI.Options | ConstOptions ,LI);
			}
		}
		public int Count
		{
			get
			{
				return LayoutItems.Count;
			}
		}
		public REXLayoutItem Current
		{
			get
			{
				return CurrentLayoutItem;
			}
		}

		public bool DisableEvents
		{
			get
			{
				return DisableEventsVal;
			}
		}

		/// <summary>
		/// Same exact-name search as GetLayoutIndex, but it returns the item, or null when nothing
		/// matches.
		/// </summary>
		public REXLayoutItem GetItem(string Name)
		{
			for (int i=0;i<Count;i++)
			{
				if(LayoutItems[i].Name==Name)
				{
					return LayoutItems[i];
				}
			}
			return null;
		}
	}
}
