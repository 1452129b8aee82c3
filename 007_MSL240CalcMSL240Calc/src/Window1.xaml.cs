/*
 * Keeps a list of line devices, checks it against a panel's address and alarm limits, and shows
 * the electrical results for a chosen cable. The device and cable tables are loaded once in the
 * constructor. The add, remove, clear and load handlers change _DevCollection, and cable edits
 * change SelectedWireParam; each then calls Calculate, which fills the result fields through
 * LoadResults. Save and load use one XML file in the roaming application-data folder.
 * SwitchModsActivate reads the device chosen in DevicesComboBox, so a device must be selected
 * before it runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;

namespace MSL240Calc.MSL240Calc
{
    /// <inheritdoc cref="Window" />
    public partial class Window1
    {
        /// <summary>
        /// Keyed by the same strings that fill DevicesComboBox, so the selected item text is used
        /// directly as the lookup key.
        /// </summary>
        private readonly Dictionary<string, DeviceData> BslDevices;
        /// <summary>
        /// Keyed by the strings that fill TabloStatusBox; used instead of BslDevices when the
        /// chosen device name starts with one of the board prefixes.
        /// </summary>
        private readonly Dictionary<string, DeviceData> TabloDevices;
        /// <summary>
        /// Keyed by cable type name; each entry supplies the list shown in CableParamComboBox.
        /// </summary>
        private readonly Dictionary<string, WireData> Cables;
        public ObservableCollection<DeviceInGrid> _DevCollection = new ObservableCollection<DeviceInGrid>();
        /// <summary>
        /// Last computed result; replaced by every Calculate call and written to XML on save.
        /// </summary>
        private CalculateResult CalcResult;
        private int MyCurrentNum;
        /// <summary>
        /// Supplies the address, alarm and current limits that AddButtonClick and LoadResults
        /// check; it is replaced when a saved system is loaded.
        /// </summary>
        private PanelData Panel;
        /// <summary>
        /// Null until a cable parameter is chosen; Calculate and both cable text-changed handlers
        /// do nothing useful while it is null.
        /// </summary>
        private WireParameters SelectedWireParam;

        //To find address in appdata 
        private string appDataDir = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData));

        /// <inheritdoc />
        public Window1()
        {
            // Must run first, because CurrentNum's setter and all later lines use controls created
            // here.
            InitializeComponent();

            CurrentNum = 1;

            // A failure to load either table ends the process with exit code -1 after showing the
            // message, because every handler later indexes these dictionaries without checks.
            try
            {
                LoadData.LoadBslDevices(out BslDevices, out TabloDevices);
                LoadData.LoadBslCables(out Cables);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                System.Environment.Exit(-1);
            }

            AboutProgramTextBlock.Text = Properties.Resources.MainLabel + $" \r\n {Properties.Resources.VersionHeader} {AssemblyVersion}";

            this.Title = AboutProgramTextBlock.Text;

            DevicesComboBox.Items.Clear();
            foreach (KeyValuePair<string, DeviceData> device in BslDevices)
                DevicesComboBox.Items.Add(device.Key);
            // SwitchModsActivate at the end of the constructor indexes BslDevices by this
            // selection, so the combo box must have a selected item by then.
            DevicesComboBox.SelectedIndex = 0;

            CableTypeComboBox.Items.Clear();
            CableParamComboBox.Items.Clear();
            foreach (KeyValuePair<string, WireData> cable in Cables)
                CableTypeComboBox.Items.Add(cable.Key);
            CableTypeComboBox.SelectedIndex = 0;

            // Default limits, used until a saved PanelData is loaded.
            Panel = new PanelData("default", 300, 300, 27, 10, 300, true, 35, 6, 240);

            TabloStatusBox.Items.Clear();
            foreach (KeyValuePair<string, DeviceData> tdevice in TabloDevices)
                TabloStatusBox.Items.Add(tdevice.Key);
            TabloStatusBox.SelectedIndex = 1;

            CalcResult = new CalculateResult();
            SwitchModsActivate();
            // Starts with an empty result, so the result fields show their empty values before any
            // device is added.
            LoadResults(CalcResult);
        }

        /// <summary>
        /// Setting this also rewrites QuantityTextBox, so the plus and minus buttons and the 240
        /// cap show in the box at once.
        /// </summary>
        private int CurrentNum
        {
            get => MyCurrentNum;
            set
            {
                MyCurrentNum = value;
                QuantityTextBox.Text = value.ToString();
            }
        }

        public ObservableCollection<DeviceInGrid> DevCollection => _DevCollection;


        #region Assembly Attribute Accessors

        /// <summary>
        ///     Программа
        /// </summary>
        public string AssemblyTitle
        {
            get
            {
                object[] attributes =
                    Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                if (attributes.Length > 0)
                {
                    AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute) attributes[0];
                    if (titleAttribute.Title != "")
                        return titleAttribute.Title;
                }

                // Used when the title attribute is missing or empty: the assembly's file name
                // without extension.
                return Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
            }
        }

        /// <summary>
        /// A trailing period is appended to the version number; the constructor puts this text
        /// after the version header in the window title.
        /// </summary>
        public string AssemblyVersion => Assembly.GetExecutingAssembly().GetName().Version + ".";

        public string AssemblyDescription
        {
            get
            {
                object[] attributes =
                    Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                if (attributes.Length == 0)
                    return "";
                return ((AssemblyDescriptionAttribute) attributes[0]).Description;
            }
        }

        public string AssemblyProduct
        {
            get
            {
                object[] attributes =
                    Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                if (attributes.Length == 0)
                    return "";
                return ((AssemblyProductAttribute) attributes[0]).Product;
            }
        }

        public string AssemblyCopyright
        {
            get
            {
                object[] attributes =
                    Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                if (attributes.Length == 0)
                    return "";
                return ((AssemblyCopyrightAttribute) attributes[0]).Copyright;
            }
        }

        public string AssemblyCompany
        {
            get
            {
                object[] attributes =
                    Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                if (attributes.Length == 0)
                    return "";
                return ((AssemblyCompanyAttribute) attributes[0]).Company;
            }
        }
        #endregion Assembly Attribute Accessors

        public string Brightness { get; private set; }

        #region Event handlers
        /// <summary>
        /// Adds the selected device with the chosen quantity and flags, lowering the quantity to
        /// fit the panel limits and merging into an existing row when possible. Then it
        /// recalculates.
        /// </summary>
        private void AddButtonClick(object sender, RoutedEventArgs e)
        {
            string Name = DevicesComboBox.SelectedValue.ToString();
            DeviceData Device = BslDevices[DevicesComboBox.SelectedItem.ToString()];
            ResourceManager rm =
                new ResourceManager("MSL240Calc.Properties.Resources", typeof(global::MSL240Calc.Properties.Resources).Assembly);
            // Nothing is added if the quantity text is not an integer, or if either check box is
            // in its indeterminate (null) state.
            if (!int.TryParse(QuantityTextBox.Text, out int Quantity))
                return;

            if (!IsDeviceActivatedCheckBox.IsChecked.HasValue)
                return;

            if (!IsDeviceAlarmCheckBox.IsChecked.HasValue)
                return;

            bool IsActivated = IsDeviceActivatedCheckBox.IsChecked.Value;
            bool IsAlarm = IsDeviceAlarmCheckBox.IsChecked.Value;

            // When a device has no separate alarm mode, its alarm flag follows the activation
            // flag.
            if (Device.HasAlarmMode.Equals(false))
                IsAlarm = IsActivated;

            int SumOfDeviceAddressUse = 0;
            int SumOfDeviceAlarmLimited = 0;
            // Totals the addresses already used, and the number of units that are in alarm and
            // count toward the alarm limit.
            foreach (DeviceInGrid deviceInGrid in _DevCollection)
            {
                SumOfDeviceAddressUse += deviceInGrid.GetTotalAddressUse();
                if (deviceInGrid.IsAlarm && deviceInGrid.AlarmLimited)
                    SumOfDeviceAlarmLimited += deviceInGrid.Quantity;
            }

            // A full panel silently ignores the click.
            if (SumOfDeviceAddressUse >= Panel.AddressNumberMax)
                return;

            int MaxAllowAddressForNewDevices = Panel.AddressNumberMax - SumOfDeviceAddressUse;
            DeviceInGrid dig = new DeviceInGrid(BslDevices[Name], Quantity, IsAlarm, IsActivated);

            // For board devices the row is rebuilt from TabloDevices using the status chosen in
            // TabloStatusBox, and that status name is passed as the row's extra name argument.
            if (Name.StartsWith("Табло-И") || Name.StartsWith("Tablo-I"))
            {
                Name = TabloStatusBox.SelectedValue.ToString();
                dig = new DeviceInGrid(TabloDevices[Name], Quantity, IsAlarm, IsActivated, Name);
            }

            // The alarm limit is checked only when the new row itself is alarmed and
            // alarm-limited; when the limit is already reached, the warning text is read from the
            // resources.
            if (IsAlarm && dig.AlarmLimited && SumOfDeviceAlarmLimited >= Panel.MaxNumOfSensorsInAlarm)
            {
                MessageBox.Show(rm.GetString("WarningMaxAlarm"));
                return;
            }

            // Integer division keeps whole units only. For example, 10 free addresses and 3
            // addresses per unit give a quantity of 3.
            if (MaxAllowAddressForNewDevices < dig.GetTotalAddressUse())
            {
                dig.Quantity = Quantity = MaxAllowAddressForNewDevices / dig.AddressUse;
            }

            // A second cap for alarm-limited rows. For example, with an alarm maximum of 20 and 18
            // already in alarm, the quantity is lowered to 2.
            if (dig.IsAlarm && dig.AlarmLimited)
            {
                MaxAllowAddressForNewDevices = Panel.MaxNumOfSensorsInAlarm - SumOfDeviceAlarmLimited;
                if (MaxAllowAddressForNewDevices < dig.Quantity)
                {
                    dig.Quantity = Quantity = MaxAllowAddressForNewDevices;
                }
            }

            bool merged = false;
            // The first existing row whose Merge returns true absorbs the new one; if none accepts
            // it, the new row is appended.
            foreach (DeviceInGrid setItem in _DevCollection)
            {
                merged = setItem.Merge(dig);
                if (merged)
                {
                    break;
                }
            }

            if (!merged)
                _DevCollection.Add(dig);
            Calculate();
        }

        /// <summary>
        /// Builds a row description the same way AddButtonClick does and subtracts it from the
        /// first row that accepts it.
        /// </summary>
        private void RemoveButtonClick(object sender, RoutedEventArgs e)
        {
            DeviceData Device = BslDevices[DevicesComboBox.SelectedItem.ToString()];

            // An empty list ends the handler here, before any parsing.
            if (_DevCollection.Count < 1)
                return;

            string name = DevicesComboBox.SelectedValue.ToString();
            if (!int.TryParse(QuantityTextBox.Text, out int quantity))
                return;

            if (!IsDeviceActivatedCheckBox.IsChecked.HasValue)
                return;

            if (!IsDeviceAlarmCheckBox.IsChecked.HasValue)
                return;

            bool isActivated = IsDeviceActivatedCheckBox.IsChecked.Value;
            bool isAlarm = IsDeviceAlarmCheckBox.IsChecked.Value;

            if (Device.HasAlarmMode.Equals(false))
                isAlarm = isActivated;

            DeviceInGrid dig = new DeviceInGrid(BslDevices[name], quantity, isAlarm, isActivated);

            if (name.StartsWith("Табло-И") || name.StartsWith("Tablo-I"))
            {
                name = TabloStatusBox.SelectedValue.ToString();
                dig = new DeviceInGrid(TabloDevices[name], quantity, isAlarm, isActivated, name);
            }

            // The row is removed only when its quantity drops to zero or below. The break right
            // after Remove stops the enumeration, which would fail if it continued over the
            // changed collection.
            foreach (DeviceInGrid setItem in _DevCollection)
            {
                if (setItem.RemoveDevices(dig))
                {
                    if (setItem.Quantity > 0)
                    {
                        break;
                    }

                    _DevCollection.Remove(setItem);
                    break;
                }
            }

            Calculate();
        }

        /// <summary>
        /// Values above 240 are replaced by 240; text that does not parse leaves CurrentNum
        /// unchanged.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (int.TryParse(QuantityTextBox.Text, out int num))
            {
                if (num > 240)
                {
                    CurrentNum = 240;
                }
                else
                {
                    CurrentNum = num;
                }
            }
        }

        /// <summary>
        /// Refills the parameter list for the chosen cable type and selects the first parameter.
        /// The label shows that cable's ParameterName.
        /// </summary>
        private void CableTypeComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            WireData ccd = Cables[CableTypeComboBox.SelectedValue.ToString()];
            string[] lst = ccd.GetParametersList();
            CableParameterLabel.Content = ccd.ParameterName;
            CableParamComboBox.Items.Clear();
            foreach (string item in lst)
                CableParamComboBox.Items.Add(item);
            CableParamComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Returns an empty result when there is no panel, no wire parameter or no device, so the
        /// display is cleared rather than computed from partial input.
        /// </summary>
        private CalculateResult Calculate()
        {
            if (Panel == null || SelectedWireParam == null || _DevCollection.Count == 0)
            {
                CalcResult = new CalculateResult();
                LoadResults(CalcResult);
                return CalcResult;
            }

            CalcResult = LineCalculate.Calculate(Panel, SelectedWireParam, _DevCollection.ToArray());
            LoadResults(CalcResult);
            return CalcResult;
        }

        /// <summary>
        /// The result texts are copied first; then the background of the total current is tinted
        /// when the total exceeds Panel.MaxCurrentMa times 1000.
        /// </summary>
        private void LoadResults(CalculateResult cr)
        {
            TypicalLengthTextBlock.Text = cr.GetLengthTypical;
            MinimalLengthTextBlock.Text = cr.GetLengthMinimal;
            TotalCurrentTextBlock.Text = cr.GetCurrentTotal;
            double ctm = cr.GetParam(ParamNames.CurrentTotal);

            // A NaN total, as in an empty result, leaves the background as it was.
            if (!double.IsNaN(ctm))
            {
                if (ctm > Panel.MaxCurrentMa * 1000)
                {
                    // Semi-transparent red marks a total over the limit; the else branch uses
                    // fully transparent white, which removes the tint.
                    var brush = new SolidColorBrush(Color.FromArgb(110, 255, 000, 000));
                    TotalCurrentTextBlock.Background = brush;
                }
                else
                {
                    var brush = new SolidColorBrush(Color.FromArgb(000, 255, 255, 255));
                    TotalCurrentTextBlock.Background = brush;
                }
            }
        }

        /// <summary>
        /// The null guard covers the moment when the parameter list is empty while it is being
        /// refilled.
        /// </summary>
        private void CableParamComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CableParamComboBox.SelectedItem == null || CableTypeComboBox.SelectedItem == null)
                return;

            // SelectedWireParam is cleared before the boxes are filled and set again only after.
            // The text-changed handlers below check it, so filling the boxes does not push values
            // back into the old parameters.
            CableResistTextBlock.Text = string.Empty;
            CableCapacityTextBlock.Text = string.Empty;
            SelectedWireParam = null;

            WireData currCableData = Cables[CableTypeComboBox.SelectedItem.ToString()];
            if (currCableData != null)
            {
                WireParameters wp = currCableData.GetWireParameter(CableParamComboBox.SelectedItem.ToString());
                if (wp != null)
                {
                    CableResistTextBlock.Text = wp.Resistance.ToString();
                    CableCapacityTextBlock.Text = wp.Capacitance.ToString();
                    // Capacitance and resistance can be edited only for cable data marked manual.
                    CableCapacityTextBlock.IsReadOnly = !currCableData.IsCableDataManual;
                    CableResistTextBlock.IsReadOnly = !currCableData.IsCableDataManual;
                    SelectedWireParam = wp;
                    SwitchModsActivate();
                    Calculate();
                }
            }
        }

        private void DevicesList_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The columns take 85% and 14% of the list width, which leaves 1% free.
            DeviceNameColumn.Width = 0.85 * DevicesList.ActualWidth;
            DeviceNumColumn.Width = 0.14 * DevicesList.ActualWidth;
        }

        private void DevicePlusButton_Click(object sender, RoutedEventArgs e)
        {
            CurrentNum += 1;
        }

        private void DeviceMinusButton_Click(object sender, RoutedEventArgs e)
        {
            // The quantity does not go below 1 through this button.
            if (CurrentNum > 1)
                CurrentNum -= 1;
        }

        private void ClearSystemButton_Click(object sender, RoutedEventArgs e)
        {
            _DevCollection.Clear();
            Calculate();
        }

        private void ReportButton_Click(object sender, RoutedEventArgs e)
        {
            // The report is built from the current panel, cable parameters and devices, even when
            // some of these are missing.
            MessageBox.Show(LineCalculate.GenerateReport(Panel, SelectedWireParam, _DevCollection.ToArray()));
        }

        private void SaveSystemButtonClick(object sender, RoutedEventArgs e)
        {
            // The same path is used by LoadSystemButtonClick; the subfolder is created on save if
            // it does not exist.
            string fileAppData = Path.Combine(appDataDir, "Ixrevan-Integral\\MSL_data.xml");

            try
            {
                XmlDocument doc = new XmlDocument();
                // The root element must be appended first, because the cable and other writers
                // append their elements to doc.ChildNodes[0].
                doc.AppendChild(doc.CreateElement("BSL240Calc", "urn:1"));
                Panel.WriteDataToXML(ref doc);
                WireData cableData = Cables[CableTypeComboBox.SelectedItem.ToString()];

                // Without valid cable data the method returns before anything is saved.
                if (cableData == null)
                    return;

                if (cableData.GetWireParameter(CableParamComboBox.SelectedItem.ToString()) == null)
                    return;
                cableData.WriteDataToXML(doc, CableParamComboBox.SelectedItem.ToString());

                foreach (DeviceInGrid device in _DevCollection)
                    device.WriteDataToXML(doc);
                // Recalculates just before writing, so the saved results match the saved inputs.
                CalculateResult cr = Calculate();
                cr.WriteDataToXML(ref doc);

                // The folder does not exist on a first save.
                Directory.CreateDirectory(Path.GetDirectoryName(fileAppData));
                doc.Save(fileAppData);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void LoadSystemButtonClick(object sender, RoutedEventArgs e)
        {
            string fileAppData = Path.Combine(appDataDir, "Ixrevan-Integral\\MSL_data.xml");
            try
            {
                XmlDocument doc = new XmlDocument();
                // Turning off the resolver stops the document from loading external DTDs or
                // entities.
                doc.XmlResolver = null;
                doc.Load(fileAppData);
                // Only the first PanelData and the first Cable_parameters elements are read.
                Panel = PanelData.LoadDataFromXML(doc.GetElementsByTagName("PanelData")[0]);

                // Only the cable name and the parameter key are read here. Resistance and
                // capacitance come from the loaded cable table when the combo box selections
                // change.
                WireData.LoadDataFromXML(doc.GetElementsByTagName("Cable_parameters")[0], out string cableType, out string param);
                CableParamComboBox.SelectedIndex = 0;
                CableTypeComboBox.SelectedItem = cableType;
                CableParamComboBox.SelectedItem = param;

                _DevCollection.Clear();
                // Each Devices element becomes one row, resolved against BslDevices.
                foreach (XmlNode d in doc.GetElementsByTagName("Devices"))
                {
                    DeviceInGrid dev = DeviceInGrid.LoadDataFromXML(d, BslDevices);
                    _DevCollection.Add(dev);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            // Runs even after a load error, so the display shows whatever state the load reached.
            Calculate();
        }

        /// <summary>
        /// Copies the clicked row back into the input controls so it can be changed or removed.
        /// </summary>
        private void DevicesListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DevicesList.SelectedItem is DeviceInGrid selDev)
            {
                DevicesComboBox.SelectedItem = selDev.Name;
                if (selDev.Name.StartsWith("Табло-И") || selDev.Name.StartsWith("Tablo-I"))
                    TabloStatusBox.SelectedItem = selDev.Brightness;
                QuantityTextBox.Text = selDev.Quantity.ToString();

                // The check boxes are set after the combo box and SwitchModsActivate. Changing the
                // combo box can reset them to the device defaults, and setting them last keeps the
                // row's own flags.
                SwitchModsActivate();

                IsDeviceActivatedCheckBox.IsChecked = selDev.IsActivate;
                IsDeviceAlarmCheckBox.IsChecked = selDev.IsAlarm;
            }
        }
        /// <summary>
        /// Shows the board status group only for board devices. Hidden keeps its layout space.
        /// </summary>
        private void DevicesComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DeviceData d = BslDevices[DevicesComboBox.SelectedItem.ToString()];
            if (d.Name.StartsWith("Табло-И") || d.Name.StartsWith("Tablo-I"))
                TabloStatusGroupBox.Visibility = Visibility.Visible;
            else
                TabloStatusGroupBox.Visibility = Visibility.Hidden;

            // Each check box is enabled according to the device's capabilities. SwitchModsActivate
            // runs afterwards and can disable the activation box again.
            IsDeviceAlarmCheckBox.IsEnabled = d.HasAlarmMode;
            IsDeviceActivatedCheckBox.IsEnabled = d.HasActivateMode;

            SwitchModsActivate();

            // Default states: the alarm box follows AlarmLimited and the activation box follows
            // AlarmStatus.
            IsDeviceAlarmCheckBox.IsChecked = d.AlarmLimited;
            IsDeviceActivatedCheckBox.IsChecked = (bool)d.AlarmStatus;
        }

        private void TabloStatusBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        { }

        #endregion event handlers

        /// <summary>
        /// Change value by user in CableCapacityTextBlock(textbox).
        /// </summary>
        /// <param name="sender">A CableCapacityTextBlock(textbox).</param>
        /// <param name="e">Standard message.</param>
        private void CableCapacityTextBlock_TextChanged(object sender, TextChangedEventArgs e)
        {
            // SetCapacitance ignores text that is not a positive number. Writing the stored value
            // back then replaces invalid input with the previous value.
            TextBox tb = sender as TextBox;
            if (tb != null && SelectedWireParam != null && tb.IsEnabled)
            {
                SelectedWireParam.SetCapacitance(tb.Text);
                tb.Text = SelectedWireParam.Capacitance.ToString();
                Calculate();
            }
        }

        /// <summary>
        /// Change value by user in CableResistTextBlock(textbox). 
        /// </summary>
        /// <param name="sender">A CableResistTextBlock(textbox).</param>
        /// <param name="e">Standard message.</param>
        private void CableResistTextBlock_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Works like the capacitance handler: only a positive number replaces the stored
            // resistance, and the box is reset to the stored value.
            TextBox tb = sender as TextBox;
            if (tb != null && SelectedWireParam != null && tb.IsEnabled)
            {
                SelectedWireParam.SetResistance(tb.Text);
                tb.Text = SelectedWireParam.Resistance.ToString();
                Calculate();
            }
        }

        /// <summary>
        /// Switching and filling data in block with enabled buttons "Activating" and "In Alarm". 
        /// </summary>
        private void SwitchModsActivate()
        {
            // Chooses one of four label layouts from the device's two mode flags, and each
            // matching case returns early.
            DeviceData Device = BslDevices[DevicesComboBox.SelectedItem.ToString()];
            ResourceManager rm = new ResourceManager("MSL240Calc.Properties.Resources", typeof(global::MSL240Calc.Properties.Resources).Assembly);
            // Button "Alarm" is enabled, Button "Activating" is disabled
            if (Device.HasActivateMode.Equals(false))
                if (Device.HasAlarmMode.Equals(true))
                {
                    // With the alarm mode only, a CurrentAlarmMa of 7000 selects a different
                    // resource text for the alarm label.
                    if (Device.CurrentAlarmMa == 7000)
                        AlarmCheckBox.Text = rm.GetString("TabDevicesInAlarmSHs");
                    else
                        AlarmCheckBox.Text = rm.GetString("TabDevicesInAlarmInd");

                    ActivateText.Visibility = Visibility.Hidden;
                    AlarmText.Visibility = Visibility.Visible;
                    return;
                }

            // Button "Alarm" is disabled, Button "Activating" is enabled
            if (Device.HasActivateMode.Equals(true))
                if (Device.HasAlarmMode.Equals(false))
                {
                    ActivatedCheckBox.Text = rm.GetString("TabDevicesInAlarm");

                    ActivateText.Visibility = Visibility.Visible;
                    AlarmText.Visibility = Visibility.Hidden;
                    return;
                }

            // All buttons are enabled
            if (Device.HasActivateMode.Equals(true))
                if (Device.HasAlarmMode.Equals(true))
                {
                    AlarmCheckBox.Text = rm.GetString("TabDevicesInAlarmSHs");
                    ActivatedCheckBox.Text = rm.GetString("TabDevicesInAlarmGrey");
                    // When both modes exist, the activation box is disabled even though
                    // DevicesComboBox_SelectionChanged enabled it; only the alarm box stays
                    // editable.
                    IsDeviceActivatedCheckBox.IsEnabled = false;

                    ActivateText.Visibility = Visibility.Visible;
                    AlarmText.Visibility = Visibility.Visible;
                    return;
                }

            // All buttons are disabled
            ActivateText.Visibility = Visibility.Hidden;
            AlarmText.Visibility = Visibility.Hidden;
        }
    }
}
