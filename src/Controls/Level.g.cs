#pragma warning disable 1591

namespace SnailQuest.Controls {
    
    
    /// <summary>
    /// Level
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public partial class Level : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        #line 13 "..\..\Controls\Level.xaml"
        internal System.Windows.Controls.Canvas cnvBubbles;
        
        #line default
        #line hidden
        
        
        #line 25 "..\..\Controls\Level.xaml"
        internal System.Windows.Controls.TextBlock txtLevel1;
        
        #line default
        #line hidden
        
        
        #line 35 "..\..\Controls\Level.xaml"
        internal System.Windows.Controls.TextBlock txtLevel2;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/SnailQuest;component/controls/level.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\Controls\Level.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.cnvBubbles = ((System.Windows.Controls.Canvas)(target));
            return;
            case 2:
            this.txtLevel1 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 3:
            this.txtLevel2 = ((System.Windows.Controls.TextBlock)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
