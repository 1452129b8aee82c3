/*
 * Tests the calculator's non-UI jobs: it loads the device and cable catalogues in the language of
 * the thread's UI culture, computes loop length and total current from a panel, a wire parameter
 * and device rows, builds the text report, and writes a setup to XML, reads it back and computes
 * again. DefaultPanel, SetCulture and Row build the inputs the tests share. The cultures are set
 * on the current thread, so each test sets them before loading or formatting instead of relying on
 * an earlier test. The expected numbers are strings with decimal commas because formatting runs
 * under "ru".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using MSL240Calc.MSL240Calc;
using Xunit;

namespace Tests.MSL240Calc
{
    // 007_MSL240CalcMSL240Calc: the non-UI jobs of the window, called as Window1 calls them. The window
    // itself (WPF) does not run under Mono.
    public class MSL240CalcTests
    {
        // The window's default panel (Window1.xaml.cs: Panel = new PanelData(...)).
        private static PanelData DefaultPanel()
        {
            // In the order the round-trip test checks, these are the name, MinAdapt 300, MinFixed
            // 300, Voltage 27, MaxNumOfSensorsInAlarm 10, MaxCurrentMa 300, adaptive,
            // AnswWinCurrThreshold 35, AnswWinMaxVoltDrop 6 and AddressNumberMax 240; the
            // hand-worked loop lengths below use the 35.
            return new PanelData("default", 300, 300, 27, 10, 300, true, 35, 6, 240);
        }

        // As App.Main: formatting always "ru", UI "ru" or "en-US".
        private static void SetCulture(string ui)
        {
            // A new "ru" culture gives the decimal comma that every expected string such as "1,74
            // " depends on.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("ru");
            // GetCultureInfo returns the cached read-only instance, unlike the separate test that
            // builds en-US with new.
            Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(ui);
        }

        /// <summary>
        /// Only the current, alarm current and resistance vary. Every row is named "d", and
        /// Calculate takes them as an array without merging them.
        /// </summary>
        private static DeviceInGrid Row(int quantity, int current, int alarmCurrent, float resistance, bool isAlarm)
        {
            return new DeviceInGrid(new DeviceData("d", current, alarmCurrent, 0, resistance, 1, false), quantity, isAlarm, false);
        }

        /// <summary>
        /// Each case gives the catalogue keys and the report caption expected for one UI language,
        /// so a wrong language makes the dictionary lookups throw.
        /// </summary>
        [Theory]
        [InlineData("ru", "БСЛ-240-А", "Табло-И", "МКЭШ 1x2x0.8", "Сопротивление жилы, Ом/км")]
        [InlineData("en-US", "BSL-240-A", "Tablo-I", "MKESH 1x2x0.8", "Conductor resistance, Ohm/km")]
        public void LoadsCataloguesAndReportInChosenLanguage(string ui, string bsl, string tablo, string cable, string caption)
        {
            SetCulture(ui);
            // The test expects tablos to hold one entry per brightness status, each with the Tablo
            // device's name.
            LoadData.LoadBslDevices(out Dictionary<string, DeviceData> devices, out Dictionary<string, DeviceData> tablos);
            LoadData.LoadBslCables(out Dictionary<string, WireData> cables);

            // The last AlarmedCurrent of a device wins; each Brightness is a Tablo status.
            Assert.Equal(204, devices[bsl].CurrentAlarmMa);
            Assert.True(devices[bsl].HasAlarmMode);
            Assert.False(devices[tablo].HasAlarmMode);
            Assert.True(devices[tablo].HasActivateMode);
            // At least two entries, so the round-trip test can pick the last key as a brightness.
            Assert.True(tablos.Count >= 2);
            Assert.All(tablos.Values, t => Assert.Equal(tablo, t.Name));
            // Cable values are read with the invariant culture under the "ru" formatting culture.
            Assert.Equal(7.5, cables[cable].GetWireParameter("0.32").Resistance);
            // At least one cable in the catalogue must be marked as entered by hand.
            Assert.Contains(cables.Values, c => c.IsCableDataManual);

            // Twenty of the catalogue's BSL devices, marked in alarm.
            var row = new DeviceInGrid(devices[bsl], 20, true, false);
            string report = LineCalculate.GenerateReport(DefaultPanel(), cables[cable].GetWireParameter("0.08"), new[] { row });
            // The report must print the chosen wire's resistance, 30, on the line after the
            // localized caption, each followed by a newline.
            Assert.Contains(caption + Environment.NewLine + "30" + Environment.NewLine, report);
            // Each row line starts with the quantity and the device name, separated by single
            // spaces.
            Assert.Contains("20 " + bsl + " ", report);
        }

        [Fact]
        public void LoadsEnglishCataloguesForAnEnglishCultureMadeAnew()
        {
            // An en-US culture that is not the cached GetCultureInfo instance.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("ru");
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            // This passes only if the English catalogue is picked for an en-US culture equal in
            // value to the cached one but not the same object.
            LoadData.LoadBslDevices(out Dictionary<string, DeviceData> devices, out Dictionary<string, DeviceData> tablos);
            LoadData.LoadBslCables(out Dictionary<string, WireData> cables);

            Assert.Contains("BSL-240-A", devices.Keys);
            Assert.Contains("MKESH 1x2x0.8", cables.Keys);
        }

        [Fact]
        public void RowsOfDevicesWhoseNameIsAPrefixStayApart()
        {
            // As AddButtonClick and RemoveButtonClick offer a new entry to the rows.
            DeviceData longer = new DeviceData("ИП-212", 10, 20, 0, 0, 1, false);
            DeviceData shorter = new DeviceData("ИП-21", 10, 20, 0, 0, 1, false);
            var row = new DeviceInGrid(longer, 3, false, false);

            // A name that is only a prefix of the row's name must not count as the same device:
            // both merging and removing refuse it.
            Assert.False(row.Merge(new DeviceInGrid(shorter, 2, false, false)));
            Assert.False(row.RemoveDevices(new DeviceInGrid(shorter, 2, false, false)));
            // The failed removal left the count as it was.
            Assert.Equal(3, row.Quantity);
            // The same device merges, adding quantities: 3 + 2 = 5.
            Assert.True(row.Merge(new DeviceInGrid(longer, 2, false, false)));
            Assert.Equal(5, row.Quantity);
        }

        // Worked through by hand: default panel, Bit 300 us, L_RC = 30/(2RC)*1000,
        // L_load = 10/(2RI)*1e6 (worst /1.7), L_aw = (4000/35 - Riso)/(2R), recRC = 390/C, cap 4 km.
        [Theory]
        // 20 BSL in alarm (204) + 100 at 300 with 0,1 Ohm: I = 34080, answer window limits both (1,738).
        [InlineData(30, 210, 20, 100, 300, 0.1f, "1,74 ", "1,74 ", "34,08 ")]
        // 100 at 1000: I = 100000, load limits: 1,667 typical, 0,980 worst.
        [InlineData(30, 210, 0, 100, 1000, 0f, "1,67 ", "0,98 ", "100 ")]
        // Light load on a thin cable: recRC = 390/210 = 1,857 limits both.
        [InlineData(5, 210, 0, 10, 10, 0f, "1,86 ", "1,86 ", "0,1 ")]
        // Light load, low R and C: every limit is above 4 km.
        [InlineData(5, 20, 0, 10, 10, 0f, "4 ", "4 ", "0,1 ")]
        public void CalculatesLoopLength(double r, double c, int inAlarm, int others, int current, float resistance, string typical, string minimal, string total)
        {
            SetCulture("ru");
            var rows = new List<DeviceInGrid>();
            // Rows in alarm draw their alarm current. For the first case, 20 × 204 = 4080 plus 100
            // × 300 = 30000 gives I = 34080, shown as "34,08 ".
            if (inAlarm > 0) rows.Add(Row(inAlarm, 10, 204, 0, true));
            rows.Add(Row(others, current, 0, resistance, false));

            CalculateResult result = LineCalculate.Calculate(DefaultPanel(), new WireParameters(r, c), rows.ToArray());

            // Each result is a formatted string with a trailing space. For the first case, with
            // Riso taken as 100 × 0,1 = 10 Ohm, (4000/35 − 10)/(2 × 30) ≈ 1,738 lies below L_RC =
            // 30/(2 × 30 × 210) × 1000 ≈ 2,38 and below the load limit, so it gives both lengths.
            Assert.Equal(typical, result.GetLengthTypical);
            Assert.Equal(minimal, result.GetLengthMinimal);
            Assert.Equal(total, result.GetCurrentTotal);
        }

        [Fact]
        public void SavedSetupLoadsBack()
        {
            SetCulture("ru");
            LoadData.LoadBslDevices(out Dictionary<string, DeviceData> devices, out Dictionary<string, DeviceData> tablos);
            LoadData.LoadBslCables(out Dictionary<string, WireData> cables);
            // Every panel value differs from the default, so a field lost on saving or loading
            // changes the comparison below.
            PanelData panel = new PanelData("mine", 200, 250, 24, 5, 100, false, 30, 7, 120);
            WireData cable = cables["МКЭШ 1x2x1.2"];
            // A Tablo row needs a brightness key to be created and to be read back.
            string brightness = tablos.Keys.Last();
            var rows = new[] {
                new DeviceInGrid(devices["БСЛ-240-А"], 3, true, false),
                new DeviceInGrid(tablos[brightness], 2, false, true, brightness),
            };
            // The result computed before saving, which the calculation from the loaded data must
            // match.
            CalculateResult saved = LineCalculate.Calculate(panel, cable.GetWireParameter("0.16"), rows);

            // As SaveSystemButtonClick writes it.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            XmlDocument doc = new XmlDocument();
            // A root element in a namespace; the loader below finds its nodes by tag name only.
            doc.AppendChild(doc.CreateElement("BSL240Calc", "urn:1"));
            panel.WriteDataToXML(ref doc);
            cable.WriteDataToXML(doc, "0.16");
            foreach (DeviceInGrid row in rows)
                row.WriteDataToXML(doc);
            saved.WriteDataToXML(ref doc);
            doc.Save(file);

            // As LoadSystemButtonClick reads it.
            XmlDocument read = new XmlDocument();
            // With no resolver, loading does not fetch external resources the file refers to.
            read.XmlResolver = null;
            read.Load(file);
            // The file is no longer needed once it has been parsed into memory.
            File.Delete(file);
            PanelData loadedPanel = PanelData.LoadDataFromXML(read.GetElementsByTagName("PanelData")[0]);
            WireData.LoadDataFromXML(read.GetElementsByTagName("Cable_parameters")[0], out string cableType, out string param);
            // Each Devices node is resolved against the device catalogue; the Tablo row resolves
            // because the catalogue also holds the Tablo device by name.
            DeviceInGrid[] loaded = read.GetElementsByTagName("Devices").Cast<XmlNode>()
                .Select(d => DeviceInGrid.LoadDataFromXML(d, devices)).ToArray();

            // Compares all ten panel fields in constructor order, which also fixes the order the
            // default panel's arguments follow.
            Assert.Equal(new object[] { "mine", 200, 250, 24, 5, 100, false, 30, 7, 120 },
                new object[] { loadedPanel.Name, loadedPanel.MinAdapt, loadedPanel.MinFixed, loadedPanel.Voltage,
                    loadedPanel.MaxNumOfSensorsInAlarm, loadedPanel.MaxCurrentMa, loadedPanel.IsAdaptive,
                    loadedPanel.AnswWinCurrThreshold, loadedPanel.AnswWinMaxVoltDrop, loadedPanel.AddressNumberMax });
            Assert.Equal("МКЭШ 1x2x1.2", cableType);
            Assert.Equal("0.16", param);
            // Name, quantity, modes, brightness and alarm current must all come back, in the same
            // order as saved.
            Assert.Equal(rows.Select(d => (d.Name, d.Quantity, d.IsAlarm, d.IsActivate, d.Brightness, d.CurrentAlarmMa)),
                loaded.Select(d => (d.Name, d.Quantity, d.IsAlarm, d.IsActivate, d.Brightness, d.CurrentAlarmMa)));
            // The cable is found again by its saved name and parameter, and the results are
            // compared as formatted strings.
            CalculateResult again = LineCalculate.Calculate(loadedPanel, cables[cableType].GetWireParameter(param), loaded);
            Assert.Equal(saved.GetLengthTypical, again.GetLengthTypical);
            Assert.Equal(saved.GetCurrentTotal, again.GetCurrentTotal);
        }
    }
}
