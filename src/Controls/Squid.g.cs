#pragma warning disable 1591

namespace SnailQuest.Controls {
    
    
    /// <summary>
    /// Squid
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public partial class Squid : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        #line 40 "..\..\Controls\Squid.xaml"
        internal System.Windows.Media.ScaleTransform scaleTransform;
        
        #line default
        #line hidden
        
        
        #line 54 "..\..\Controls\Squid.xaml"
        internal System.Windows.Controls.Grid grdMain;
        
        #line default
        #line hidden
        
        
        #line 57 "..\..\Controls\Squid.xaml"
        internal System.Windows.Shapes.Ellipse ellTop;
        
        #line default
        #line hidden
        
        
        #line 63 "..\..\Controls\Squid.xaml"
        internal System.Windows.Shapes.Path pthBottom;
        
        #line default
        #line hidden
        
        
        #line 69 "..\..\Controls\Squid.xaml"
        internal System.Windows.Shapes.Ellipse leftPupil;
        
        #line default
        #line hidden
        
        
        #line 75 "..\..\Controls\Squid.xaml"
        internal System.Windows.Shapes.Ellipse rightPupil;
        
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
            System.Uri resourceLocater = new System.Uri("/SnailQuest;component/controls/squid.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\Controls\Squid.xaml"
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
            this.scaleTransform = ((System.Windows.Media.ScaleTransform)(target));
            return;
            case 2:
            this.grdMain = ((System.Windows.Controls.Grid)(target));
            return;
            case 3:
            this.ellTop = ((System.Windows.Shapes.Ellipse)(target));
            return;
            case 4:
            this.pthBottom = ((System.Windows.Shapes.Path)(target));
            return;
            case 5:
            this.leftPupil = ((System.Windows.Shapes.Ellipse)(target));
            return;
            case 6:
            this.rightPupil = ((System.Windows.Shapes.Ellipse)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
