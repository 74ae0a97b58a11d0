namespace DTUSystem.Properties {
    /// <summary>
    ///   一个强类型的资源类，用于查找本地化的字符串等。
    /// </summary>
    // 此类是由 StronglyTypedResourceBuilder
    // 类通过类似于 ResGen 或 Visual Studio 的工具自动生成的。
    // 若要添加或移除成员，请编辑 .ResX 文件，然后重新运行 ResGen
    // (以 /str 作为命令选项)，或重新生成 VS 项目。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        /// <summary>
        ///   返回此类使用的缓存的 ResourceManager 实例。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DTUSystem.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        /// <summary>
        ///   使用此强类型资源类，为所有资源查找
        ///   重写当前线程的 CurrentUICulture 属性。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        public static System.Drawing.Bitmap AddNestedTable_32x {
            get {
                object obj = ResourceManager.GetObject("AddNestedTable_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap AddNestedTable_32x1 {
            get {
                object obj = ResourceManager.GetObject("AddNestedTable_32x1", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap All_32x {
            get {
                object obj = ResourceManager.GetObject("All_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap AppFlyout_32x {
            get {
                object obj = ResourceManager.GetObject("AppFlyout_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap ApplicationInstalled_32x {
            get {
                object obj = ResourceManager.GetObject("ApplicationInstalled_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap ApplicationTemplate_32xLG {
            get {
                object obj = ResourceManager.GetObject("ApplicationTemplate_32xLG", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap Business_32x {
            get {
                object obj = ResourceManager.GetObject("Business_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap CheckOutItem_32x {
            get {
                object obj = ResourceManager.GetObject("CheckOutItem_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap column_32xLG {
            get {
                object obj = ResourceManager.GetObject("column_32xLG", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap Comment_24x {
            get {
                object obj = ResourceManager.GetObject("Comment_24x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap ConfigurationEditor_32x {
            get {
                object obj = ResourceManager.GetObject("ConfigurationEditor_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap Control_32x {
            get {
                object obj = ResourceManager.GetObject("Control_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap ControlFlow_32x {
            get {
                object obj = ResourceManager.GetObject("ControlFlow_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap Create_32x {
            get {
                object obj = ResourceManager.GetObject("Create_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap DatabaseSource_32x {
            get {
                object obj = ResourceManager.GetObject("DatabaseSource_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap DataGridArrowRightWithAsterisk_32x {
            get {
                object obj = ResourceManager.GetObject("DataGridArrowRightWithAsterisk_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap Datalist_32x {
            get {
                object obj = ResourceManager.GetObject("Datalist_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap DataMiningPrediction_32x {
            get {
                object obj = ResourceManager.GetObject("DataMiningPrediction_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap DataServer_32x {
            get {
                object obj = ResourceManager.GetObject("DataServer_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap DeleteListItem_32x {
            get {
                object obj = ResourceManager.GetObject("DeleteListItem_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap DeleteQuery_32x {
            get {
                object obj = ResourceManager.GetObject("DeleteQuery_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap DetailPageItemTemplate_32x {
            get {
                object obj = ResourceManager.GetObject("DetailPageItemTemplate_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap DownloadFile_32x {
            get {
                object obj = ResourceManager.GetObject("DownloadFile_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap EventLog_32x {
            get {
                object obj = ResourceManager.GetObject("EventLog_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap Expand_16x {
            get {
                object obj = ResourceManager.GetObject("Expand_16x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap ExportToExcel_32x {
            get {
                object obj = ResourceManager.GetObject("ExportToExcel_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap ExportToExcel_32x1 {
            get {
                object obj = ResourceManager.GetObject("ExportToExcel_32x1", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap Folder_32x {
            get {
                object obj = ResourceManager.GetObject("Folder_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap Help_32x {
            get {
                object obj = ResourceManager.GetObject("Help_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap HistoryTable_32x {
            get {
                object obj = ResourceManager.GetObject("HistoryTable_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap ImportPackage_32x {
            get {
                object obj = ResourceManager.GetObject("ImportPackage_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap InformationSymbol_32xLG {
            get {
                object obj = ResourceManager.GetObject("InformationSymbol_32xLG", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap Library_32x {
            get {
                object obj = ResourceManager.GetObject("Library_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap LibrarySetting_32x {
            get {
                object obj = ResourceManager.GetObject("LibrarySetting_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap LinkedServer_32x {
            get {
                object obj = ResourceManager.GetObject("LinkedServer_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap Login_32x {
            get {
                object obj = ResourceManager.GetObject("Login_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap ModalPopup_32x {
            get {
                object obj = ResourceManager.GetObject("ModalPopup_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap MultiFlatFileConnection_32x {
            get {
                object obj = ResourceManager.GetObject("MultiFlatFileConnection_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap Note_32xMD {
            get {
                object obj = ResourceManager.GetObject("Note_32xMD", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap PowerSupply_32x {
            get {
                object obj = ResourceManager.GetObject("PowerSupply_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap ProcessComplete_32x {
            get {
                object obj = ResourceManager.GetObject("ProcessComplete_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap ProcessError_32x {
            get {
                object obj = ResourceManager.GetObject("ProcessError_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap Processor_32x {
            get {
                object obj = ResourceManager.GetObject("Processor_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap ProductivityPowerTools_32x {
            get {
                object obj = ResourceManager.GetObject("ProductivityPowerTools_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap QueryView_32x {
            get {
                object obj = ResourceManager.GetObject("QueryView_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap Refresh_32x {
            get {
                object obj = ResourceManager.GetObject("Refresh_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap ReturnValue_32x {
            get {
                object obj = ResourceManager.GetObject("ReturnValue_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap Run_32x {
            get {
                object obj = ResourceManager.GetObject("Run_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap Save_32x {
            get {
                object obj = ResourceManager.GetObject("Save_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap SelectAll_32x {
            get {
                object obj = ResourceManager.GetObject("SelectAll_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap SendEmail_32x {
            get {
                object obj = ResourceManager.GetObject("SendEmail_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap Settings_32xMD {
            get {
                object obj = ResourceManager.GetObject("Settings_32xMD", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap StartHierarchy_32x {
            get {
                object obj = ResourceManager.GetObject("StartHierarchy_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap StartRemoteDebugger {
            get {
                object obj = ResourceManager.GetObject("StartRemoteDebugger", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap StatusInformation_cyan_32x {
            get {
                object obj = ResourceManager.GetObject("StatusInformation_cyan_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap StatusSecurityCritical_32xLG {
            get {
                object obj = ResourceManager.GetObject("StatusSecurityCritical_32xLG", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap StatusSecurityOK_32x {
            get {
                object obj = ResourceManager.GetObject("StatusSecurityOK_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap Stop_32x {
            get {
                object obj = ResourceManager.GetObject("Stop_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap TableGroup_32x {
            get {
                object obj = ResourceManager.GetObject("TableGroup_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap TestSuiteRequirement_32x {
            get {
                object obj = ResourceManager.GetObject("TestSuiteRequirement_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap Time_32x {
            get {
                object obj = ResourceManager.GetObject("Time_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap TranslationsView_32x {
            get {
                object obj = ResourceManager.GetObject("TranslationsView_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap TreeGroup_32x {
            get {
                object obj = ResourceManager.GetObject("TreeGroup_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap UploadFile_32x {
            get {
                object obj = ResourceManager.GetObject("UploadFile_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap VSO_Collapse_16x {
            get {
                object obj = ResourceManager.GetObject("VSO_Collapse_16x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap VSO_Folder_hoverblue_32x {
            get {
                object obj = ResourceManager.GetObject("VSO_Folder_hoverblue_32x", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
