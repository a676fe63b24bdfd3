/*
 * Adds an IsInGroup extender property that puts controls into a read-only group. Each member
 * control gets a ControlInfo, stored in a hashtable keyed by the control. That ControlInfo listens
 * to the control's VisibleChanged event and to the group's ReadOnlyChanged event. When either
 * fires, a visible member either takes the group's read-only colours and a disabled window style,
 * or gets back its saved colours and its own enabled state. In design mode nothing is attached or
 * changed.
 */
namespace Dalsadex.WinForms
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Drawing;
	using System.Runtime.InteropServices;

	#region ReadOnlyGroup class
	/// <summary>
	/// Summary description for ReadOnlyGroup.
	/// </summary>
	[ToolboxBitmap(typeof(ReadOnlyGroup), "ReadOnlyGroup.bmp")]
	[ProvideProperty("IsInGroup",typeof(Control))]
	public class ReadOnlyGroup : Component, IExtenderProvider
	{
        /// <summary>
        /// Per-control state: the colours saved before read-only was applied, and whether it is
        /// applied now.
        /// </summary>
        private class ControlInfo
        {
            #region private consts
            private const Int32 GWL_STYLE		= (-16);
            private const Int32 GWL_EXSTYLE		= (-20);
            /// <summary>
            /// Window style bit that blocks input. It is set directly, so the WinForms Enabled
            /// property keeps its value.
            /// </summary>
            private const Int32 WS_DISABLED		= 0x08000000;
            #endregion

            #region private vars
            private ReadOnlyGroup _rog;
            private Control _ctrl;
            /// <summary>
            /// Captured at construction and again on each ReadOnlyOn; ReadOnlyOff restores them.
            /// </summary>
            private Color _oldBackColor;
            private Color _oldForeColor;
            /// <summary>
            /// True from ReadOnlyOn until ReadOnlyOff. It lets a repeated ReadOnlyOn restore the
            /// real colours before it captures them again.
            /// </summary>
            private Boolean _isReadOnly;
            #endregion

            #region dll imports
            [DllImport("user32.dll", SetLastError=true, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
            private static extern Int32 GetWindowLong(HandleRef hWnd, Int32 idx);

            [DllImport("user32.dll", SetLastError=true, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
            private static extern Int32 SetWindowLong(HandleRef hWnd, Int32 idx, Int32 val);

            [DllImport("user32.dll", SetLastError=true, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
            private static extern Boolean EnableWindow(HandleRef hWnd, Boolean enable);
            #endregion

            #region private methods
            /// <summary>
            /// Works on the window of _ctrl. Enabling goes through EnableWindow. Disabling only ORs
            /// WS_DISABLED into the style and leaves the managed Enabled flag alone, so ReadOnlyOff
            /// can still read the program's own choice from it.
            /// </summary>
            private void EnableControl(Control ctrl, Boolean enable)
            {
                // Reading Handle creates the window if it does not exist yet. HandleRef keeps the
                // control alive during the native calls.
                HandleRef wnd = new HandleRef(_ctrl,_ctrl.Handle);
                Int32 style = GetWindowLong(wnd,GWL_STYLE);
                if (enable)
                {
                    EnableWindow(wnd,enable);
                }
                else
                {
                    SetWindowLong(wnd, GWL_STYLE, style | WS_DISABLED);
                }
            }

            #endregion

            #region internal methods
            /// <summary>
            /// Create the ReadOnly state information for a control of the group.
            /// </summary>
            /// <param name="rog"></param>
            /// <param name="ctrl"></param>
            internal ControlInfo(ReadOnlyGroup rog, Control ctrl)
            {
                if (rog == null)
                    throw new ArgumentNullException("rog", "ReadOnlyGroup component is required.");

                if (ctrl == null)
                    throw new ArgumentNullException("ctrl", "Control is required.");

                _rog = rog;
                _ctrl = ctrl;
                _oldBackColor = _ctrl.BackColor;
                _oldForeColor = _ctrl.ForeColor;
                _isReadOnly = false;

                // With no handlers in design mode, the designer always shows the control's own
                // colours and state.
                if (!_rog.DesignMode)
                {
                    // Both events go to one handler, which reads the group's current state rather
                    // than the event. Until one of them fires, a newly added control keeps its
                    // look even if the group is already read-only.
                    _ctrl.VisibleChanged += new EventHandler(this.ReadOnlyChanged_Handler);
                    _rog.ReadOnlyChanged += new EventHandler(this.ReadOnlyChanged_Handler);
                }
            }

            /// <summary>
            /// Set Back & Fore color of the control in ReadOnly mode.
            /// </summary>
            private void ReadOnlyOn()
            {
                if (!_rog.DesignMode && _ctrl.Visible)
                {
                    // Without undoing first, the read-only colours would be saved as the old ones
                    // and lost. Example: fore colour Red, read-only colour ControlText; a second
                    // On without this step would save ControlText over Red.
                    if (_isReadOnly)
                        ReadOnlyOff();

                    _isReadOnly = true;
                    _oldBackColor = _ctrl.BackColor;
                    _oldForeColor = _ctrl.ForeColor;

                    _ctrl.BackColor = _rog.ReadOnlyBackColor;
                    _ctrl.ForeColor = _rog.ReadOnlyForeColor;
                    EnableControl(_ctrl, false);
                }
            }

            /// <summary>
            /// Reset Back & Fore color of the control.
            /// </summary>
            private void ReadOnlyOff()
            {
                if (!_rog.DesignMode)
                {
                    _isReadOnly = false;

                    // Allow recover the original color, if dervied class hasn't change it's color for any reason.
                    if (_ctrl.ForeColor.Equals(_rog.ReadOnlyForeColor))
                    {
                        // Example: saved Red, read-only ControlText. A control still showing
                        // ControlText goes back to Red; one the program set to Blue in the
                        // meantime stays Blue.
                        if (!_ctrl.ForeColor.Equals(_oldForeColor))
                            _ctrl.ForeColor = _oldForeColor;
                    }

                    if (_ctrl.BackColor.Equals(_rog.ReadOnlyBackColor))
                    {
                        if (!_ctrl.BackColor.Equals(_oldBackColor))
                            _ctrl.BackColor = _oldBackColor;
                    }
                    
                    // A control that the program disabled stays disabled.
                    EnableControl(_ctrl, _ctrl.Enabled);
                }
            }

            /// <summary>
            /// Detaches the handlers, so a control taken out of the group no longer follows it.
            /// </summary>
            internal void Release()
            {
                // A new delegate for the same instance method matches the one added, so these
                // removals detach this instance's handlers.
                _ctrl.VisibleChanged -= new EventHandler(this.ReadOnlyChanged_Handler);
                _rog.ReadOnlyChanged -= new EventHandler(this.ReadOnlyChanged_Handler);
            }
            #endregion

            #region event handlers
            private void ReadOnlyChanged_Handler(object sender, EventArgs e)
            {
                // Hidden controls are left as they are. Showing one raises VisibleChanged and
                // brings it up to date. Hiding one also raises it, but the check makes that a
                // no-op.
                if (!_rog.DesignMode && _ctrl.Visible)
                {
                    if(_rog.ReadOnly)
                        ReadOnlyOn();
                    else
                        ReadOnlyOff();
                }
            }
            #endregion
        }

        #region member vars
        /// <summary>
        /// Maps each member control object to its ControlInfo. Presence in this table is what
        /// GetIsInGroup reports.
        /// </summary>
        private Hashtable _controlInfos = new Hashtable();
        private Boolean _readOnly;
        /// <summary>
        /// The default read-only look uses the system control colours.
        /// </summary>
        private Color _readOnlyBackColor = SystemColors.Control;
        private Color _readOnlyForeColor = SystemColors.ControlText;
        private System.ComponentModel.Container components;
        #endregion

		#region ctor
		/// <summary>
		/// Adding itself to the container lets the owning form dispose the group together with its
		/// other components.
		/// </summary>
		public ReadOnlyGroup(System.ComponentModel.IContainer container)
		{
			//
			// Required for Windows.Forms Class Composition Designer support
			//
			container.Add(this);
			InitializeComponent();

		}

		
		public ReadOnlyGroup()
		{
			//
			// Required for Windows.Forms Class Composition Designer support
			//
			InitializeComponent();

		}
		#endregion

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		#endregion

		#region IExtenderProvider Members

		/// <summary>
		/// Any Control is accepted, so the designer offers IsInGroup on every control.
		/// </summary>
		public bool CanExtend( object extendee )
		{
			return extendee is Control;
		}
		#endregion

        #region extended property - Allow extender control to mange this control for ReadOnly functionality
        /// <summary>
        /// Extender setter. Setting true again replaces the ControlInfo, so the colours are
        /// captured again from the control's current ones. The removed ControlInfo is released
        /// from the control and from ReadOnlyChanged. A null control is ignored.
        /// </summary>
        public void SetIsInGroup(object ctrl, bool bValue)
        {
            if (ctrl != null)
            {
                // Outside design mode this check is skipped. A non-Control then reaches the
                // ControlInfo constructor as null and throws ArgumentNullException.
                if (DesignMode && !CanExtend(ctrl))
                    throw new InvalidOperationException(ctrl.GetType().ToString() + " is not supported.");

                ControlInfo info = GetControlInfo(ctrl);
                if (info != null)
                    info.Release();
                if (bValue)
                {
                    // Remove comes before Add because Hashtable.Add throws on a key that is
                    // already present.
                    if (info != null)
                        _controlInfos.Remove(ctrl);
                    _controlInfos.Add(ctrl, new ControlInfo(this, (ctrl as Control)));
                }
                else 
                {
                    // Nothing is restored here: a control removed while read-only keeps its
                    // read-only colours and disabled style.
                    if (info != null)
                        _controlInfos.Remove(ctrl);
                }                
            }
        }

        [DefaultValue(false)]
        [Category("ReadOnlyProvider")]
        [Description("Add or remove control from this ReadOnly Group.")]
        public bool GetIsInGroup(object ctrl)
        {
            // The argument is cast to Control before the lookup. A null or a non-Control becomes a
            // null key, which Hashtable.ContainsKey rejects with ArgumentNullException.
            return (GetControlInfo(ctrl as Control) != null);
        }
        #endregion

        #region properties

        /// <summary>
        /// Changing either colour raises no event. Members pick up the new value on their next
        /// ReadOnlyOn.
        /// </summary>
        [Category("Appearance"), Description("Get or Set BackColor of this group controls in ReadOnly state.")]
        public Color ReadOnlyBackColor
        {
            get {return this._readOnlyBackColor;}
            set { this._readOnlyBackColor = value; }
        }


        [Category("Appearance"), Description("Get or Set ForeColor of this group controls in ReadOnly state.")]
        public Color ReadOnlyForeColor
        {
            get {return this._readOnlyForeColor;}
            set { this._readOnlyForeColor = value; }
        }

        [DefaultValue(false)]
        [Browsable(false)]
        public bool ReadOnly
        {
            get {return this._readOnly;}
            set 
            {
                Boolean bOldReadOnly = _readOnly;
                _readOnly = value;
                // The event fires only on a real change. Assigning the same value leaves the
                // controls and their saved colours untouched.
                if (bOldReadOnly != value)
                {
                    OnReadOnlyChanged(EventArgs.Empty);
                }
            }
        }
        #endregion

        #region events
        /// <summary>
        /// Occurs after the ReadOnly state has change.
        /// </summary>
        public event EventHandler ReadOnlyChanged;

        /// <summary>
        /// Raises the ReadOnlyChanged event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnReadOnlyChanged(EventArgs e)
        {
            // Every member's ControlInfo has subscribed here, so one raise updates every visible
            // member.
            if (ReadOnlyChanged != null)
                ReadOnlyChanged(this,e);
        }
        #endregion

        #region private methods
        /// <summary>
        /// Returns null for a control that is not in the group.
        /// </summary>
        private ControlInfo GetControlInfo(object ctrl)
        {
            ControlInfo info = null;

            if (this._controlInfos.ContainsKey(ctrl))
                info = this._controlInfos[ctrl] as ControlInfo;

            return info;
        }
        #endregion
    }
    #endregion
}
