namespace DORVOTIA.Resources
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCode()]
    internal class Resources
    {
        private static System.Resources.ResourceManager resourceMan;

        private static System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("DORVOTIA.Resources.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string _ConnectForm_Text
        {
            get
            {
                return ResourceManager.GetString("_ConnectForm_Text", resourceCulture);
            }
        }

        internal static string Button_CloseCon
        {
            get
            {
                return ResourceManager.GetString("Button_CloseCon", resourceCulture);
            }
        }

        internal static string CALPanel_ResetTuningCurrent_Text
        {
            get
            {
                return ResourceManager.GetString("CALPanel_ResetTuningCurrent_Text", resourceCulture);
            }
        }

        internal static string CALPanel_ResetTuningR_Text
        {
            get
            {
                return ResourceManager.GetString("CALPanel_ResetTuningR_Text", resourceCulture);
            }
        }

        internal static string CALPanel_Tuning500mAButton_Text
        {
            get
            {
                return ResourceManager.GetString("CALPanel_Tuning500mAButton_Text", resourceCulture);
            }
        }

        internal static string CALPanel_Tuning500mΩButton_Text
        {
            get
            {
                return ResourceManager.GetString("CALPanel_Tuning500mΩButton_Text", resourceCulture);
            }
        }

        internal static string CALPanel_Tuning500ΩButton_Text
        {
            get
            {
                return ResourceManager.GetString("CALPanel_Tuning500ΩButton_Text", resourceCulture);
            }
        }

        internal static string CALPanel_Tuning50AButton_Text
        {
            get
            {
                return ResourceManager.GetString("CALPanel_Tuning50AButton_Text", resourceCulture);
            }
        }

        internal static string CALPanel_Tuning50mAButton_Text
        {
            get
            {
                return ResourceManager.GetString("CALPanel_Tuning50mAButton_Text", resourceCulture);
            }
        }

        internal static string CALPanel_Tuning50ΩButton_Text
        {
            get
            {
                return ResourceManager.GetString("CALPanel_Tuning50ΩButton_Text", resourceCulture);
            }
        }

        internal static string CALPanel_Tuning5AButton_Text
        {
            get
            {
                return ResourceManager.GetString("CALPanel_Tuning5AButton_Text", resourceCulture);
            }
        }

        internal static string CALPanel_Tuning5ΩButton_Text
        {
            get
            {
                return ResourceManager.GetString("CALPanel_Tuning5ΩButton_Text", resourceCulture);
            }
        }

        internal static string CALPanel_TuningStopButton_Text
        {
            get
            {
                return ResourceManager.GetString("CALPanel_TuningStopButton_Text", resourceCulture);
            }
        }

        internal static string Clear_AllRecord_Confirm_Message
        {
            get
            {
                return ResourceManager.GetString("Clear_AllRecord_Confirm_Message", resourceCulture);
            }
        }

        internal static string ConnectForm_btnCancel_Text
        {
            get
            {
                return ResourceManager.GetString("ConnectForm_btnCancel_Text", resourceCulture);
            }
        }

        internal static string ConnectForm_btnConnect_Text
        {
            get
            {
                return ResourceManager.GetString("ConnectForm_btnConnect_Text", resourceCulture);
            }
        }

        internal static string ConnectForm_btnRefresh_Text
        {
            get
            {
                return ResourceManager.GetString("ConnectForm_btnRefresh_Text", resourceCulture);
            }
        }

        internal static string ConnectForm_lblBaudRate_Text
        {
            get
            {
                return ResourceManager.GetString("ConnectForm_lblBaudRate_Text", resourceCulture);
            }
        }

        internal static string ConnectForm_lblPort_Text
        {
            get
            {
                return ResourceManager.GetString("ConnectForm_lblPort_Text", resourceCulture);
            }
        }

        internal static string ConnectForm_ScanningPorts
        {
            get
            {
                return ResourceManager.GetString("ConnectForm_ScanningPorts", resourceCulture);
            }
        }

        internal static string ConnectForm_Title
        {
            get
            {
                return ResourceManager.GetString("ConnectForm_Title", resourceCulture);
            }
        }

        internal static string Error_NoPort
        {
            get
            {
                return ResourceManager.GetString("Error_NoPort", resourceCulture);
            }
        }

        internal static string Error_NoSelectPort
        {
            get
            {
                return ResourceManager.GetString("Error_NoSelectPort", resourceCulture);
            }
        }

        internal static string Excel_WorksheetName
        {
            get
            {
                return ResourceManager.GetString("Excel_WorksheetName", resourceCulture);
            }
        }

        internal static string Export_DefaultFileName
        {
            get
            {
                return ResourceManager.GetString("Export_DefaultFileName", resourceCulture);
            }
        }

        internal static string Export_ExcelFilter
        {
            get
            {
                return ResourceManager.GetString("Export_ExcelFilter", resourceCulture);
            }
        }

        internal static string Form1_PortsText_Text
        {
            get
            {
                return ResourceManager.GetString("Form1_PortsText_Text", resourceCulture);
            }
        }

        internal static string Form1_TableTitle_Text
        {
            get
            {
                return ResourceManager.GetString("Form1_TableTitle_Text", resourceCulture);
            }
        }

        internal static string Form1_Title
        {
            get
            {
                return ResourceManager.GetString("Form1_Title", resourceCulture);
            }
        }

        internal static string Label_Export
        {
            get
            {
                return ResourceManager.GetString("Label_Export", resourceCulture);
            }
        }

        internal static string LeftViewPanel_CurrentLabel_Text
        {
            get
            {
                return ResourceManager.GetString("LeftViewPanel_CurrentLabel_Text", resourceCulture);
            }
        }

        internal static string LeftViewPanel_RLabel_Text
        {
            get
            {
                return ResourceManager.GetString("LeftViewPanel_RLabel_Text", resourceCulture);
            }
        }

        internal static string MainSunnyForm_FilterAll_Text
        {
            get
            {
                return ResourceManager.GetString("MainSunnyForm_FilterAll_Text", resourceCulture);
            }
        }

        internal static string MainSunnyForm_FilterGroup_Text
        {
            get
            {
                return ResourceManager.GetString("MainSunnyForm_FilterGroup_Text", resourceCulture);
            }
        }

        internal static string MainSunnyForm_Metric_Text
        {
            get
            {
                return ResourceManager.GetString("MainSunnyForm_Metric_Text", resourceCulture);
            }
        }

        internal static string MainSunnyForm_MetricResistance_Text
        {
            get
            {
                return ResourceManager.GetString("MainSunnyForm_MetricResistance_Text", resourceCulture);
            }
        }

        internal static string MainSunnyForm_MetricVoltage_Text
        {
            get
            {
                return ResourceManager.GetString("MainSunnyForm_MetricVoltage_Text", resourceCulture);
            }
        }

        internal static string MainSunnyForm_ReportButton_Text
        {
            get
            {
                return ResourceManager.GetString("MainSunnyForm_ReportButton_Text", resourceCulture);
            }
        }

        internal static string MainSunnyForm_Title
        {
            get
            {
                return ResourceManager.GetString("MainSunnyForm_Title", resourceCulture);
            }
        }

        internal static string Message_BaudRateChange
        {
            get
            {
                return ResourceManager.GetString("Message_BaudRateChange", resourceCulture);
            }
        }

        internal static string Message_ChangeLanguage
        {
            get
            {
                return ResourceManager.GetString("Message_ChangeLanguage", resourceCulture);
            }
        }

        internal static string Message_ClearOk
        {
            get
            {
                return ResourceManager.GetString("Message_ClearOk", resourceCulture);
            }
        }

        internal static string Message_CommErr
        {
            get
            {
                return ResourceManager.GetString("Message_CommErr", resourceCulture);
            }
        }

        internal static string Message_conAndTimeout
        {
            get
            {
                return ResourceManager.GetString("Message_conAndTimeout", resourceCulture);
            }
        }

        internal static string Message_connectErr
        {
            get
            {
                return ResourceManager.GetString("Message_connectErr", resourceCulture);
            }
        }

        internal static string Message_connecting
        {
            get
            {
                return ResourceManager.GetString("Message_connecting", resourceCulture);
            }
        }

        internal static string Message_ConnectTimeOut
        {
            get
            {
                return ResourceManager.GetString("Message_ConnectTimeOut", resourceCulture);
            }
        }

        internal static string Message_DeviceInfotimeOut
        {
            get
            {
                return ResourceManager.GetString("Message_DeviceInfotimeOut", resourceCulture);
            }
        }

        internal static string Message_Disconnect
        {
            get
            {
                return ResourceManager.GetString("Message_Disconnect", resourceCulture);
            }
        }

        internal static string Message_Error
        {
            get
            {
                return ResourceManager.GetString("Message_Error", resourceCulture);
            }
        }

        internal static string Message_ExportError
        {
            get
            {
                return ResourceManager.GetString("Message_ExportError", resourceCulture);
            }
        }

        internal static string Message_ExportSuccess
        {
            get
            {
                return ResourceManager.GetString("Message_ExportSuccess", resourceCulture);
            }
        }

        internal static string Message_GetPortErr
        {
            get
            {
                return ResourceManager.GetString("Message_GetPortErr", resourceCulture);
            }
        }

        internal static string Message_NoCon
        {
            get
            {
                return ResourceManager.GetString("Message_NoCon", resourceCulture);
            }
        }

        internal static string Message_NoData
        {
            get
            {
                return ResourceManager.GetString("Message_NoData", resourceCulture);
            }
        }

        internal static string Message_Notice
        {
            get
            {
                return ResourceManager.GetString("Message_Notice", resourceCulture);
            }
        }

        internal static string Message_OpenNow
        {
            get
            {
                return ResourceManager.GetString("Message_OpenNow", resourceCulture);
            }
        }

        internal static string Message_PortDescripte
        {
            get
            {
                return ResourceManager.GetString("Message_PortDescripte", resourceCulture);
            }
        }

        internal static string Message_ReceiveOver
        {
            get
            {
                return ResourceManager.GetString("Message_ReceiveOver", resourceCulture);
            }
        }

        internal static string Message_UnsupportedMode
        {
            get
            {
                return ResourceManager.GetString("Message_UnsupportedMode", resourceCulture);
            }
        }

        internal static string Message_waitToResponse
        {
            get
            {
                return ResourceManager.GetString("Message_waitToResponse", resourceCulture);
            }
        }

        internal static string panel1_DeviceName_Text
        {
            get
            {
                return ResourceManager.GetString("panel1_DeviceName_Text", resourceCulture);
            }
        }

        internal static string panel1_DeviceVersion_Text
        {
            get
            {
                return ResourceManager.GetString("panel1_DeviceVersion_Text", resourceCulture);
            }
        }

        internal static string PanelButton_ButtonAllData_Text
        {
            get
            {
                return ResourceManager.GetString("PanelButton_ButtonAllData_Text", resourceCulture);
            }
        }

        internal static string PanelButton_ButtonClear_Text
        {
            get
            {
                return ResourceManager.GetString("PanelButton_ButtonClear_Text", resourceCulture);
            }
        }

        internal static string PanelButton_ButtonCon_Text
        {
            get
            {
                return ResourceManager.GetString("PanelButton_ButtonCon_Text", resourceCulture);
            }
        }

        internal static string PanelButton_ButtonDisCon_Text
        {
            get
            {
                return ResourceManager.GetString("PanelButton_ButtonDisCon_Text", resourceCulture);
            }
        }

        internal static string PanelButton_ButtonExport_Text
        {
            get
            {
                return ResourceManager.GetString("PanelButton_ButtonExport_Text", resourceCulture);
            }
        }

        internal static string PanelRec_ButtonRefresh_Text
        {
            get
            {
                return ResourceManager.GetString("PanelRec_ButtonRefresh_Text", resourceCulture);
            }
        }

        internal static string PanelRec_LabelRemain_Text
        {
            get
            {
                return ResourceManager.GetString("PanelRec_LabelRemain_Text", resourceCulture);
            }
        }

        internal static string PanelRec_LabelTotal_Text
        {
            get
            {
                return ResourceManager.GetString("PanelRec_LabelTotal_Text", resourceCulture);
            }
        }

        internal static string PanelRec_LabelUsed_Text
        {
            get
            {
                return ResourceManager.GetString("PanelRec_LabelUsed_Text", resourceCulture);
            }
        }

        internal static string PanelTable_ButtonEnd_Text
        {
            get
            {
                return ResourceManager.GetString("PanelTable_ButtonEnd_Text", resourceCulture);
            }
        }

        internal static string PanelTable_ButtonHome_Text
        {
            get
            {
                return ResourceManager.GetString("PanelTable_ButtonHome_Text", resourceCulture);
            }
        }

        internal static string PanelTable_ButtonNext_Text
        {
            get
            {
                return ResourceManager.GetString("PanelTable_ButtonNext_Text", resourceCulture);
            }
        }

        internal static string PanelTable_ButtonPre_Text
        {
            get
            {
                return ResourceManager.GetString("PanelTable_ButtonPre_Text", resourceCulture);
            }
        }

        internal static string PanelTable_LabelPage_Text
        {
            get
            {
                return ResourceManager.GetString("PanelTable_LabelPage_Text", resourceCulture);
            }
        }

        internal static string Report_AverageResistance
        {
            get
            {
                return ResourceManager.GetString("Report_AverageResistance", resourceCulture);
            }
        }

        internal static string Report_AverageTemperature
        {
            get
            {
                return ResourceManager.GetString("Report_AverageTemperature", resourceCulture);
            }
        }

        internal static string Report_AverageVoltage
        {
            get
            {
                return ResourceManager.GetString("Report_AverageVoltage", resourceCulture);
            }
        }

        internal static string Report_BasicInfoSection
        {
            get
            {
                return ResourceManager.GetString("Report_BasicInfoSection", resourceCulture);
            }
        }

        internal static string Report_BatteryCount
        {
            get
            {
                return ResourceManager.GetString("Report_BatteryCount", resourceCulture);
            }
        }

        internal static string Report_ChartsSection
        {
            get
            {
                return ResourceManager.GetString("Report_ChartsSection", resourceCulture);
            }
        }

        internal static string Report_ConclusionSection
        {
            get
            {
                return ResourceManager.GetString("Report_ConclusionSection", resourceCulture);
            }
        }

        internal static string Report_ConclusionSummaryFormat
        {
            get
            {
                return ResourceManager.GetString("Report_ConclusionSummaryFormat", resourceCulture);
            }
        }

        internal static string Report_DefaultFileName
        {
            get
            {
                return ResourceManager.GetString("Report_DefaultFileName", resourceCulture);
            }
        }

        internal static string Report_FailRecordIdsFormat
        {
            get
            {
                return ResourceManager.GetString("Report_FailRecordIdsFormat", resourceCulture);
            }
        }

        internal static string Report_GenerateErrorMessage
        {
            get
            {
                return ResourceManager.GetString("Report_GenerateErrorMessage", resourceCulture);
            }
        }

        internal static string Report_GenerateSuccessMessage
        {
            get
            {
                return ResourceManager.GetString("Report_GenerateSuccessMessage", resourceCulture);
            }
        }

        internal static string Report_Group
        {
            get
            {
                return ResourceManager.GetString("Report_Group", resourceCulture);
            }
        }

        internal static string Report_NoDataMessage
        {
            get
            {
                return ResourceManager.GetString("Report_NoDataMessage", resourceCulture);
            }
        }

        internal static string Report_NoValue
        {
            get
            {
                return ResourceManager.GetString("Report_NoValue", resourceCulture);
            }
        }

        internal static string Report_PassRecordIdsFormat
        {
            get
            {
                return ResourceManager.GetString("Report_PassRecordIdsFormat", resourceCulture);
            }
        }

        internal static string Report_RawDataSection
        {
            get
            {
                return ResourceManager.GetString("Report_RawDataSection", resourceCulture);
            }
        }

        internal static string Report_Reporter
        {
            get
            {
                return ResourceManager.GetString("Report_Reporter", resourceCulture);
            }
        }

        internal static string Report_ResistanceChartTitle
        {
            get
            {
                return ResourceManager.GetString("Report_ResistanceChartTitle", resourceCulture);
            }
        }

        internal static string Report_ResultChartTitle
        {
            get
            {
                return ResourceManager.GetString("Report_ResultChartTitle", resourceCulture);
            }
        }

        internal static string Report_StartTime
        {
            get
            {
                return ResourceManager.GetString("Report_StartTime", resourceCulture);
            }
        }

        internal static string Report_TestLocation
        {
            get
            {
                return ResourceManager.GetString("Report_TestLocation", resourceCulture);
            }
        }

        internal static string Report_TestObject
        {
            get
            {
                return ResourceManager.GetString("Report_TestObject", resourceCulture);
            }
        }

        internal static string Report_Title
        {
            get
            {
                return ResourceManager.GetString("Report_Title", resourceCulture);
            }
        }

        internal static string Report_VoltageChartTitle
        {
            get
            {
                return ResourceManager.GetString("Report_VoltageChartTitle", resourceCulture);
            }
        }

        internal static string Report_WarningRecordIdsFormat
        {
            get
            {
                return ResourceManager.GetString("Report_WarningRecordIdsFormat", resourceCulture);
            }
        }

        internal static string Report_WorksheetName
        {
            get
            {
                return ResourceManager.GetString("Report_WorksheetName", resourceCulture);
            }
        }

        internal static string ReportConfigForm_CancelButton
        {
            get
            {
                return ResourceManager.GetString("ReportConfigForm_CancelButton", resourceCulture);
            }
        }

        internal static string ReportConfigForm_GenerateButton
        {
            get
            {
                return ResourceManager.GetString("ReportConfigForm_GenerateButton", resourceCulture);
            }
        }

        internal static string ReportConfigForm_GroupLabel
        {
            get
            {
                return ResourceManager.GetString("ReportConfigForm_GroupLabel", resourceCulture);
            }
        }

        internal static string ReportConfigForm_GroupRequiredMessage
        {
            get
            {
                return ResourceManager.GetString("ReportConfigForm_GroupRequiredMessage", resourceCulture);
            }
        }

        internal static string ReportConfigForm_ReporterLabel
        {
            get
            {
                return ResourceManager.GetString("ReportConfigForm_ReporterLabel", resourceCulture);
            }
        }

        internal static string ReportConfigForm_TestLocationLabel
        {
            get
            {
                return ResourceManager.GetString("ReportConfigForm_TestLocationLabel", resourceCulture);
            }
        }

        internal static string ReportConfigForm_TestObjectLabel
        {
            get
            {
                return ResourceManager.GetString("ReportConfigForm_TestObjectLabel", resourceCulture);
            }
        }

        internal static string ReportConfigForm_Title
        {
            get
            {
                return ResourceManager.GetString("ReportConfigForm_Title", resourceCulture);
            }
        }

        internal static string TuningPanel_CurrentTuningLabel_Text
        {
            get
            {
                return ResourceManager.GetString("TuningPanel_CurrentTuningLabel_Text", resourceCulture);
            }
        }

        internal static string TuningPanel_RTuningLabel_Text
        {
            get
            {
                return ResourceManager.GetString("TuningPanel_RTuningLabel_Text", resourceCulture);
            }
        }

        internal static string TuningPanel_TuningTips_Text
        {
            get
            {
                return ResourceManager.GetString("TuningPanel_TuningTips_Text", resourceCulture);
            }
        }
    }
}
