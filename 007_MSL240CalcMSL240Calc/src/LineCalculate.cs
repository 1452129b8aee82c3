/*
 * Works out the longest allowed loop cable for a panel, one cable's per-km values and a set of
 * device groups, and renders the result as a text report. Calculate derives separate length limits
 * from signal delay, total device current and the answer-window voltage drop, writing each step
 * into a CalculateResult. It then takes the smallest limit for a typical case and a worst case,
 * and caps both by 390 divided by the cable capacitance and by 4. GenerateReport reruns Calculate
 * and prints the inputs, the devices and both lengths.
 */
using System;
using System.Text;
using System.Windows;
using MSL240Calc.MSL240Calc;
using MSL240Calc.Properties;

namespace MSL240Calc.MSL240Calc
{
    static class LineCalculate
    {
        /// <summary>
        /// All arithmetic is in double, so zero inputs give infinity or NaN rather than an
        /// exception: with no devices and a panel voltage above 17, CurrentTotal and
        /// CapacitanceLoad are 0, making LengthMaxDueToLoad infinite and VoltageDropDevice NaN.
        /// </summary>
        static public CalculateResult Calculate(PanelData panel, WireParameters wireParam, DeviceInGrid[] devices)
        {
            CalculateResult result = new CalculateResult();

            // длительность бита в зависимости от режима прибора
            double BitStrettoUsFisso = panel.IsAdaptive ? panel.MinAdapt : panel.MinFixed;
            // Adaptive panels use MinAdapt and others use MinFixed; this bit duration feeds both
            // the delay limit and the low-time step.
            result.WriteParam(ParamNames.BitStrettoUsFisso, BitStrettoUsFisso);
            // уровень тока ответного окна
            double CurrentLevelMa = panel.AnswWinCurrThreshold;
            result.WriteParam(ParamNames.CurrentLevelMa, panel.AnswWinCurrThreshold);
            // максимально допустимое падение напряжения
            int VoltageMaxDropAnswWindow = panel.AnswWinMaxVoltDrop - 2;
            result.WriteParam(ParamNames.VoltageMaxDropAnswWindow, VoltageMaxDropAnswWindow);
            // максимально допустимое время задержки
            const double MAX_PERCENT_OF_DELAY = (float)10 / 100;
            double MaxDelayRC = BitStrettoUsFisso * MAX_PERCENT_OF_DELAY;
            result.WriteParam(ParamNames.MaxDelayRC, MaxDelayRC);
            // постоянная времени кабеля
            double TauPerKm = wireParam.Capacitance * wireParam.Resistance * 2;
            result.WriteParam(ParamNames.TauPerKm, TauPerKm);
            // максимальная длина согласно требованиям RC
            double LengthMaxDueToRC = MaxDelayRC / TauPerKm * 1000;
            result.WriteParam(ParamNames.LengthMaxDueToRC, LengthMaxDueToRC);
            // выходное напряжение системы
            double SystemV0 = panel.Voltage * 1f;

            // калькулирование

            // суммарный ток, потребляемый устройствами
            double CurrentTotal = 0;
            double CapacitanceLoad = 0;
            double ImpendanceTotalDeviceIsolators = 0;

            // Each device group adds its totals of current, load capacitance and isolator
            // resistance to the three sums.
            foreach (DeviceInGrid elm in devices)
            {
                CurrentTotal += elm.GetTotalAbsorbedurrent();
                CapacitanceLoad += elm.GetTotalLoadCapacitance();
                ImpendanceTotalDeviceIsolators += elm.GetTotalIsolatorResistance();
            }

            result.WriteParam(ParamNames.CurrentTotal, CurrentTotal);
            result.WriteParam(ParamNames.CapacitanceLoad, CapacitanceLoad);
            result.WriteParam(ParamNames.ImpendanceTotalDeviceIsolators, ImpendanceTotalDeviceIsolators);

            // значения результатов
            // 1) РАСЧЕТ ПО ТОКУ

            // ширина буфера одного бита
            double BitWide = BitStrettoUsFisso*2.2f;
            result.WriteParam(ParamNames.BitWide, BitWide);
            // общее время, когда линия нала в низкий уровень
            double TotalLowTime = BitWide * 37;
            result.WriteParam(ParamNames.TotalLowTime, TotalLowTime);
            // падение напряжения на устройстве
            double VoltageDropDevice = TotalLowTime * CurrentTotal / (CapacitanceLoad * 1000000);
            result.WriteParam(ParamNames.VoltageDropDevice, VoltageDropDevice);
            // минимально возможное напряжение на устройстве
            float VoltageMinAtDevice = 17f;
            result.WriteParam(ParamNames.VoltageMinAtDevice, VoltageMinAtDevice);
            // максимально возможное угасание
            double MaxVoltageLoss = SystemV0 - VoltageMinAtDevice;
            // максимальная длина согласно токовой нагрузки
            double LengthMaxDueToLoad = (MaxVoltageLoss) / (wireParam.Resistance * 2 * (CurrentTotal)) * 1000000;
            result.WriteParam(ParamNames.LengthMaxDueToLoad, LengthMaxDueToLoad);
            // результаты в "худшем" случае:
            // делим длину кабеля на 1.7
            double LengthMaxDueToLoadWorstCase = LengthMaxDueToLoad * (float)(1 / 1.7);
            result.WriteParam(ParamNames.LengthMaxDueToLoadWorstCase, LengthMaxDueToLoadWorstCase);

            // 3) РАСЧЕТ ПО ОКНУ ОТВЕТА

            // максимальное угасание в ответном окне
            double LengthMaxResByAnswWinStandart = (((double)VoltageMaxDropAnswWindow * 1000 / CurrentLevelMa) - ImpendanceTotalDeviceIsolators) / (wireParam.Resistance * 2);
            double LengthMaxResByAnswWinWorst = LengthMaxResByAnswWinStandart;

            // 4) ОПРЕДЕЛЕНИЕ НАИБОЛЬШЕЙ ДЛИНЫ.
            // выбираем минимальное расстояние из полученных
            double ResultsStandart = LengthMaxResByAnswWinStandart;
            double ResultsWorst = LengthMaxDueToLoadWorstCase;

            // типовой случай
            if (LengthMaxDueToRC < ResultsStandart) ResultsStandart = LengthMaxDueToRC;
            if (LengthMaxDueToLoad < ResultsStandart) ResultsStandart = LengthMaxDueToLoad;

            // худший случай
            if (LengthMaxDueToRC < ResultsWorst) ResultsWorst = LengthMaxDueToRC;
            if (LengthMaxResByAnswWinWorst < ResultsWorst) ResultsWorst = LengthMaxResByAnswWinWorst;
            // определение максимального расстояния, согласно реактивной требованию причем выбирается наименьшее из трех
            double recRC = 390 / wireParam.Capacitance;
            // ограничение максимальной длинны по типовому случаю
            if (ResultsStandart > recRC) ResultsStandart = recRC;
            // ограничение максимальной длинны в худшем возможном случае
            if (ResultsWorst > recRC) ResultsWorst = recRC;
            // These clamps run last, so apart from NaN both stored lengths are at most 4 and at
            // most recRC.
            if (ResultsWorst > 4) ResultsWorst = 4; // не более 4 км.
            if (ResultsStandart > 4) ResultsStandart = 4; // не более 4 км.

            result.WriteParam(ParamNames.LengthMaxWorstCase, ResultsWorst);
            result.WriteParam(ParamNames.LengthMaxStandartCase, ResultsStandart);

            return result;
        }//Calculate

        /// <summary>
        /// Prints the raw doubles from GetParam rather than the rounded getter strings, so the
        /// lengths appear at full precision in the current culture's format.
        /// </summary>
        static public string GenerateReport(PanelData panel, WireParameters wireParam, DeviceInGrid[] devices)
        {
            CalculateResult result = Calculate(panel, wireParam, devices);


            StringBuilder sb = new StringBuilder();

            sb.Append("**********************");
            sb.Append(Environment.NewLine);
            sb.Append("LOOP CALCULATOR REPORT");
            sb.Append(Environment.NewLine);
            sb.Append("**********************");
            sb.Append(Environment.NewLine);

            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            sb.Append(Resources.TabParamSystem);
            sb.Append(Environment.NewLine);

            sb.Append(panel.Name);
            sb.Append(Environment.NewLine);
            sb.Append(Resources.TabConductorResistance);
            sb.Append(Environment.NewLine);
            sb.Append(wireParam.Resistance);
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            sb.Append(Resources.TabCapacity);
            sb.Append(Environment.NewLine);
            sb.Append(wireParam.Capacitance);
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            sb.Append(Resources.TabVoltage);
            sb.Append(Environment.NewLine);
            sb.Append(panel.Voltage);
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            sb.Append(Resources.TabSystemComposition);
            sb.Append(Environment.NewLine);
            foreach (DeviceInGrid dg in devices)
            {
                sb.Append(dg.Quantity); sb.Append(" "); sb.Append(dg.Name);
                sb.Append(" ");
                // Groups marked both alarm and activate get the combined label, alarm-only groups
                // get the single label, and others get no label; the space that follows is written
                // in every case.
                if (dg.IsAlarm && dg.IsActivate)
                {
                    sb.Append(Resources.TabDevicesInAlarm);
                }
                else if (dg.IsAlarm)
                {
                    sb.Append(Resources.TabDeviceInAlarm);
                }
                sb.Append(" ");
                // A null Brightness leaves only the trailing space before the line break.
                if (dg.Brightness != null) sb.Append(dg.Brightness);
                sb.Append(Environment.NewLine);
            }
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            sb.Append(Resources.TabLineLength);
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            sb.Append(Resources.TabTypical);
            sb.Append(Environment.NewLine);
            sb.Append(result.GetParam(ParamNames.LengthMaxStandartCase));
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            sb.Append(Resources.TabMinimal);
            sb.Append(Environment.NewLine);
            sb.Append(result.GetParam(ParamNames.LengthMaxWorstCase));
            sb.Append(Environment.NewLine);
            return sb.ToString();
        }
    }
}
