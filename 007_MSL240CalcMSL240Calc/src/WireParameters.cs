namespace MSL240Calc.MSL240Calc
{
    /// <summary>
    /// Класс описывает параметры линии (кабеля), такие как сопротивление жилы и удалённую ёмкость
    /// </summary>
    internal class WireParameters
    {
        /// <summary>
        /// Создаёт новый объект с определёнными параметрами линии
        /// </summary>
        /// <param name="resistance">Сопротивление жильы</param>
        /// <param name="capacitance">Ёмкость линии</param>
        public WireParameters(double resistance, double capacitance)
        {
            Resistance = resistance;
            Capacitance = capacitance;
        }

        /// <summary>
        /// Сопротивление постоянному току жилы кабеля в Ом
        /// </summary>
        public double Resistance { get; private set; }

        /// <summary>
        /// Ёмкость линии в пФ. Практически - ёмкость до удалённого конца линии. 
        /// </summary>
        public double Capacitance { get; private set; }

        /// <summary>
        /// Изменить ёмкость, тестируя значение от пользователя(если вдруг пользователь захочет воспользоваться этим)
        /// </summary>
        /// <param name="s">Значение, введённое пользователем</param>
        public void SetCapacitance(string s)
        {
            // Text that does not parse, zero or a negative value leaves the capacitance unchanged.
            // The parse uses the current culture.
            if (double.TryParse(s, out double prop) && prop > 0)
                Capacitance = prop;
        }
        /// <summary>
        /// Изменить сопротивление, тестируя значение от пользователя(если вдруг пользователь захочет воспользоваться этим)
        /// </summary>
        /// <param name="s">Значение, введённое пользователем</param>
        public void SetResistance(string s)
        {
            // Text that does not parse, zero or a negative value leaves the resistance unchanged.
            if (double.TryParse(s, out double prop) && prop > 0)
                Resistance = prop;
        }
    }
}
