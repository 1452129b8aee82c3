using System;
using System.Globalization;

namespace SignalRWindowsService.AnalogValues
{
    public static class AnalogConverters
    {
        /// <summary>
        /// Пересчет показаний АЦП в цифру
        /// </summary>
        /// <param name="volt"></param>
        /// <returns></returns>
        public static float AnalogTemperatureToValue(byte volt)
        {
            // Pairs of {ADC reading, degrees C}, with readings in ascending order. The lookup
            // below depends on this order.
            float[][] A = new float[][] { new float[] { 2, -40 }, new float[] { 4, -30 }, new float[] { 9, -20 }, new float[] { 16, -10 }, new float[] { 29, 0 }, new float[] { 49, 10 }, new float[] { 73, 20 }, new float[] { 100, 30 }, new float[] { 130, 40 }, new float[] { 155, 50 }, new float[] { 165, float.Parse("54", CultureInfo.InvariantCulture) }, new float[] { 170, float.Parse("56", CultureInfo.InvariantCulture) }, new float[] { 174, float.Parse("58", CultureInfo.InvariantCulture) }, new float[] { 178, float.Parse("60", CultureInfo.InvariantCulture) }, new float[] { 186, float.Parse("65", CultureInfo.InvariantCulture) }, new float[] { 195, float.Parse("70", CultureInfo.InvariantCulture) }, new float[] { 209, float.Parse("80", CultureInfo.InvariantCulture) }, new float[] { 220, float.Parse("90", CultureInfo.InvariantCulture) }, new float[] { 230, float.Parse("100", CultureInfo.InvariantCulture) }, new float[] { 255, float.Parse("105", CultureInfo.InvariantCulture) } };

            float x1, x2, y1, y2;
            float a, b = 0;
            for (int i = 0; i < A.Length - 1; i++)
            {
                // Each segment is closed [lower, upper]; a reading shared by two segments gives the
                // same value in both. For example, volt 40 falls between
                // {29, 0} and {49, 10}: a = 10/20 = 0.5, b = (49*0 - 10*29)/20 = -14.5, giving
                // 0.5*40 - 14.5 = 5.5.
                if (volt >= A[i][0] && volt <= A[i + 1][0])
                {
                    x1 = A[i][0];
                    x2 = A[i + 1][0];
                    y1 = A[i][1];
                    y2 = A[i + 1][1];
                    a = (y2 - y1) / (x2 - x1);
                    b = ((x2 * y1) - (y2 * x1)) / (x2 - x1);
                    return a * volt + b;
                }
            }
            // Readings 0 and 1, below the table, match no segment, so they give the table's lowest
            // value, -40.
            return A[0][1];
        }

        /// <summary>
        /// Пересчет показаний АЦП в строку с температурой
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string AnalogTemperatureToString(byte value)
        {
            // Formats with the current culture, so the decimal separator may vary. For example, 40
            // gives "5.5° С (40)" or "5,5° С (40)".
            return string.Format("{0:F1}° С ({1})", AnalogTemperatureToValue(value), value);
        }

        /// <summary>
        /// Пересчет показаний переключателя температур в цифру
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int TemperatureToValue(byte value)
        {
            //значение -40..35 > 0x0..0xF
            // -5..-40 > 0x0..0x7
            // 0..+35 > 0x8..0xF

            if (value >= 0x0 && value <= 0x7)
            {
                // Codes 0x0..0x7 map downward in 5-degree steps: 0 gives -5 and 7 gives -40.
                return (value + 1) * -5;
            }
            if (value >= 0x8 && value <= 0xF)
            {
                // Codes 0x8..0xF map upward from zero: 8 gives 0 and 15 gives 35.
                return (value - 8) * 5;
            }

            var fakeException = new Exception(value.ToString((IFormatProvider) CultureInfo.InvariantCulture));

            // Values above 0xF come back unchanged as the raw byte.
            return value;
        }

        /// <summary>
        /// Пересчет показаний переключателя температур в строку
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string TemperatureToString(byte value)
        {
            try
            {
                // The result is whole degrees, so no decimal formatting is needed.
                int a = TemperatureToValue(value);
                return string.Format("{0}° C", a);
            }
            catch (Exception ex)
            {
                return string.Format("ошибка ({0})", ex.ToString());
            }
        }

        /// <summary>
        /// Пересчет показаний АЦП в строку напряжения батарейного модуля
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string BatteryToString(byte value)
        {
            float val = (float) value;
            if (value == 0x0)
            {
                // Code 0 means the voltage is at or below the lowest step, so a bound is shown
                // instead of a number.
                return string.Format("<=2,7 В", value);
            }
            if (value >= 0x1 && value <= 0xF)
            {
                // Only argument {1} is printed. Each step is 0.1 V from 2.6 V: 1 gives 2.7 and 15
                // gives 4.1.
                return string.Format("{1:F1} В", value, (26 + val)/10);
            }
            // Codes above 0xF are shown with their raw value.
            return string.Format("Ошибка ({0})", value);
        }

        /// <summary>
        /// Пересчет показаний АЦП в цифру напряжения батарейного модуля
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static float BatteryToValue(byte value)
        {
            float val = (float) value;
            if (value == 0x0)
            {
                // Both code 0 and out-of-range codes return 0, so the number alone cannot tell
                // them apart. Use BatteryToString when the distinction matters.
                return 0;
            }
            if (value >= 0x1 && value <= 0xF)
            {
                // Same scale as BatteryToString: code 10 gives 3.6.
                return (26 + val)/10;
            }
            return 0;
        }
    }
}
