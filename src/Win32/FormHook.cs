/*
 * Makes Tab navigation work on a WinForms form shown modelessly inside a Win32 message loop. Once
 * a non-modal form is shown, a WH_GETMESSAGE hook passes keyboard messages to IsDialogMessage, and
 * child windows are moved in z-order by TabIndex so the dialog manager tabs in the same order.
 * Arrow, Enter and Escape keys are kept away from IsDialogMessage. The hook is removed when the
 * form closes.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Win32
{
	/// <summary>
	/// To Provide proper tabOrders for WIN32 - Based Message Loop
	/// Type Dialog
	/// </summary>
	public class FormHook{
		
		/// <summary>
		/// Matched exactly or by subclass. Windows of these types keep their z-order, but their
		/// children are still reordered.
		/// </summary>
		private readonly static Type[] TypesFilter = new[]{ //do not reorder TABS for this kind of elements
			typeof(SplitterPanel),
			typeof(ToolStripContainer),
			typeof(ToolStripContentPanel)
		};
		
		//references
		private Form FormRef;
		private LocalWindowsHook HookRef;
		private List<int> KeysFilter;
		
		/// <summary>
		/// Must be constructed before the form is shown, because the hook is installed from the
		/// Shown event.
		/// </summary>
		public FormHook(Form form){
			FormRef = form;
			FormRef.Shown += new EventHandler(FormRef_Shown);
			FormRef.FormClosed += new FormClosedEventHandler(FormRef_FormClosed);
			
			KeysFilter = new List<int>();
			KeysFilter.Add((int)Keys.Down); //filter!
			KeysFilter.Add((int)Keys.Up); //filter!
			KeysFilter.Add((int)Keys.Enter); //filter!
			KeysFilter.Add((int)Keys.Escape); //filter!
			KeysFilter.Add((int)Keys.Left); //filter!
			KeysFilter.Add((int)Keys.Right); //filter!
		}
		
		/// <summary>
		/// Call after the controls change. Modal forms are skipped, since they get no hook.
		/// </summary>
		public void Update(){
			if(!FormRef.Modal){
				FixWin32TabOrder(FormRef.Controls);	
			}
		}
		
		public void Update(Control.ControlCollection containerControls){
			if(!FormRef.Modal){
				FixWin32TabOrder(containerControls);	
			}
		}
		
		void FormRef_FormClosed(object sender, FormClosedEventArgs e)
		{
			if(HookRef != null){
				HookRef.Uninstall();
				HookRef.HookInvoked -= new LocalWindowsHook.HookEventHandler(HookRef_HookInvoked);
			}
		}
		
		void FormRef_Shown(object sender, EventArgs e)
		{
			if(!FormRef.Modal){
				// One hook per form, and only for non-modal forms, so FormClosed finds HookRef
				// null for modal ones.
				HookRef = new LocalWindowsHook(User32.HookType.WH_GETMESSAGE);
				HookRef.Install();
				HookRef.HookInvoked += new LocalWindowsHook.HookEventHandler(HookRef_HookInvoked);
				
				FixWin32TabOrder(FormRef.Controls);
			}
		}
		
		//Work around!
		public void WndProc (ref Message m)	{
			switch(m.Msg){
				case 295:
					break;
					
				case 296:
					break;
			}
		}
		
		void HookRef_HookInvoked(object sender, LocalWindowsHook.HookEventArgs e)
		{
            // wParam 1 marks a message being removed from the queue, so a message that is only
            // peeked is not handled twice.
            if (e.HookCode >= 0 && new IntPtr(1) == e.wParam)
            {
                uint msg = (uint)Marshal.ReadInt32(
                    e.lParam, Marshal.OffsetOf(typeof(User32.MSG), "Msg").ToInt32()
                );
                
                uint key = (uint)Marshal.ReadInt32(
                    e.lParam, Marshal.OffsetOf(typeof(User32.MSG), "wParam").ToInt32()
                );

                // The range starts at WM_KEYDOWN (256) and covers the keyboard messages the hook
                // handles.
                if (256<= msg && msg <= 265)
                {
                	// Keys in KeysFilter bypass IsDialogMessage and reach the normal loop. Of
                	// those, only Escape and Enter are mapped to the cancel and accept buttons, on
                	// their key-down message alone, so a press clicks once.
                	if(!KeysFilter.Contains((int)key)){ //filter!
	                    // A nonzero result means the dialog manager handled the message, for
	                    // example by moving focus on Tab.
	                    if (User32.IsDialogMessage(FormRef.Handle, e.lParam) != 0)
	                    {
	                        // message has already been dispatched,
	                        // so set Msg to something idempotent
	                        Marshal.WriteInt32(
	                            e.lParam, Marshal.OffsetOf(typeof(User32.MSG), "Msg").ToInt32(), 0
	                        );
	                       
	                        Marshal.WriteInt32(
	                            e.lParam, Marshal.OffsetOf(typeof(User32.MSG), "wParam").ToInt32(), 0
	                        );
	                       
	                        Marshal.WriteInt32(
	                            e.lParam, Marshal.OffsetOf(typeof(User32.MSG), "lParam").ToInt32(), 0
	                        );
	                    }
                    
                    }else if(msg == 256){ //WM_KEYDOWN
                        	
                    	if(key == (uint)Keys.Escape){ //ESC
                    		if(FormRef != null && FormRef.CancelButton != null){
                    			FormRef.CancelButton.PerformClick();
                    		}
                    		
                    	}else if(key == (uint)Keys.Enter){ //ENTER
                    		if(FormRef != null && FormRef.AcceptButton != null){
                    			FormRef.AcceptButton.PerformClick();
                    		}
                    	}
                    	
                    }
                    
                }
            }
		}
		
		private static bool IsFilteredType(Control c){
			foreach(Type t in TypesFilter){
				if(c.GetType().IsSubclassOf(t) || c.GetType().Equals(t)) {
					return true;
				}
			}
			
			return false;
		}
		
		private static void FixWin32TabOrder(Control.ControlCollection containerControls){
			SortedDictionary<int, Control> tabsOrdered = new SortedDictionary<int, Control>();
			
			// Controls that share a TabIndex keep only the first one found; the others are neither
			// moved nor searched for children.
			foreach(Control ctn in containerControls){
				if(!tabsOrdered.ContainsKey(ctn.TabIndex))
					tabsOrdered.Add(ctn.TabIndex, ctn);
			}
			
			Control control;
			foreach(KeyValuePair<int, Control> kvp in tabsOrdered){
				control = kvp.Value;
				
				try{
					// Only tab stops, GroupBox and Panel are moved. A NotSupportedException from
					// one control is ignored, so it cannot stop the pass.
					if(control.TabStop || control is GroupBox || control is Panel)
					 	if(!IsFilteredType(control)) //Only reordering if the type isn't filtered
					 		User32.SetWindowPos(control.Handle, User32.HWND_BOTTOM, 0, 0, 0, 0, 0x0001 | 0x0002 | 0x0008 | 0x0010 | 0x0400); 
				}catch(NotSupportedException){
					//just ignore
				}
				
				// Depth-first: the children are ordered among themselves after their parent is
				// placed.
				FixWin32TabOrder(control.Controls); //recursive
			}
		}
	}
}
