/*
 * Converts the service's internal tree nodes, geodata, analog readings, schema objects and user
 * records into the API objects sent to clients, and turns incoming user and user-group API objects
 * back into internal objects. Most node-list converters first sort the nodes by Info.Number. They
 * then build each entry from two shared helpers: CreateObjectInfo for identity fields and
 * CreateObjectState for condition text, flags and a CSS colour. The state path runs from the
 * node's management interface through ConvertFromManagmentItemEvent and ConvertColorCodesToCss.
 * Time windows are computed by CalcFromAndToDates into two thread-static fields that DateTimeFrom
 * and DateTimeTo read back, so the calculation and the reads must run on the same thread. Reverse
 * conversion gets objects from the application's device factory and keeps only referenced GUIDs
 * that the data controller resolves to nodes.
 */
using Telvanor.Configuration;
using Telvanor.StreletzIntegral.Api.Types;
using Core;
using Core.Common;
using Core.Managment;
using Core.tree;
using CustomEntities.Managment;
using Engine;
using Engine.Managment;
using log4net;
using SignalRWindowsService.AnalogValues;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;

namespace SignalRWindowsService.Common
{
    /// <summary>
    /// Вспомогательный класс для некоторых действий, связанных с  DataHub-ом 
    /// </summary>
    public static class Utilities
    {
        #region Private fields

        /// <summary>
        /// С какого времени считывать данные
        /// </summary>
        [ThreadStatic]
        private static DateTime dateTimeFrom;

        /// <summary>
        /// По какое время считывать данные
        /// </summary>
        [ThreadStatic]
        private static DateTime dateTimeTo;

        /// <summary>
        /// Logger for this class; within it only CreateLogicalObjectInfos writes here, while the
        /// other converters report through System.Diagnostics.Trace.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType);

        #endregion Private fields

        #region Internal Properties

        /// <summary>
        /// Вычисленная дата, с которой нужно получить данные
        /// </summary>
        internal static DateTime DateTimeFrom
        {
            get
            {
                // Because the field is ThreadStatic, this returns the calling thread's copy, which
                // is DateTime.MinValue on a thread where CalcFromAndToDates has never stored a
                // window.
                return dateTimeFrom;
            }
        }

        /// <summary>
        /// Вычисленная дата, до которой нужно получить данные
        /// </summary>
        internal static DateTime DateTimeTo
        {
            get
            {
                // Follows the same per-thread rule as DateTimeFrom: the value is whatever
                // CalcFromAndToDates last stored on this thread.
                return dateTimeTo;
            }
        }

        #endregion Internal Properties

        #region Public methods

        /// <summary>
        /// Конвертация базовой геоданной во внешне-моделируемую геодану
        /// </summary>
        /// <param name="baseGeodataList">База геоданных</param>
        /// <returns>Список отслеживаемых геообъеков</returns>
        public static List<Geodata> TransformBaseGeodataToGeodata(List<BaseGeodata> baseGeodataList)
        {
            // Builds a new list in input order; the input list itself is not modified.
            List<Geodata> mygeodataList = new List<Geodata>();
            foreach (var item in baseGeodataList)
            {
                // Only InvalidOperationException is caught. The failing item is left out and
                // traced, and the loop continues; any other exception leaves the method.
                try
                {
                    // Fields are copied one to one, except that GeodataSource is stored as the
                    // integer value of its enum and CoordinatesFixed is taken from CoordinatesOk.
                    mygeodataList.Add(new Geodata
                    {
                        ObjectGuid = item.NodeGuid,
                        Latitude = item.Latitude,
                        Longitude = item.Lonitude,
                        Precision = item.Precisiond,
                        TimePoint = item.TimePoint,
                        GnssOn = item.GnssOn,
                        Altitude = item.Altitude,
                        Rate = item.Rate,
                        AvgSpeed = item.AvgSpeed,
                        Distance = item.Distance,
                        Duration = item.Duration,
                        GeodataSource = (int)item.GeodataSource,
                        CoordinatesFixed = item.CoordinatesOk,
                        LocalSchemaId = item.LocalSchema
                    });
                }
                catch (System.InvalidOperationException e)
                {
                    System.Diagnostics.Trace.TraceError("GeoData creating.");
                    System.Diagnostics.Trace.TraceError(e.Message);
                    System.Diagnostics.Trace.TraceError(e.StackTrace);
                }
            }

            // The result can be shorter than the input when items were dropped by the catch above.
            return mygeodataList;
        }

        /// <summary>
        /// Получить временные рамки получения данных
        /// </summary>
        /// <param name="trackInfoRes">Условия запроса</param>
        public static void FormTimeFromAndToParameters(GeoDeviceTrackInfoRes trackInfoRes)
        {
            // Order matters here: CalcFromAndToDates stores its result in the thread-static
            // fields, and the next two lines read them back on the same thread. If the span type
            // reaches the default branch, nothing is stored, and the request receives whatever
            // this thread computed last, or DateTime.MinValue.
            Utilities.CalcFromAndToDates(trackInfoRes.TimeSpanType, trackInfoRes.TimeFrom, trackInfoRes.TimeTill);
            // The request's own bounds are overwritten, so on return it carries the resolved
            // window instead of the values the caller sent.
            trackInfoRes.TimeFrom = Utilities.DateTimeFrom;
            trackInfoRes.TimeTill = Utilities.DateTimeTo;
        }

        /// <summary>
        /// Вычисление дат, с которых получать данные для указанного промежутка времени
        /// </summary>
        /// <param name="timeSpanType">Тип промежутка времени</param>
        /// <param name="timeFrom">Начальная дата</param>
        /// <param name="timeTill">Конечная дата</param>
        public static void CalcFromAndToDates(TimeSpanTypeEnum timeSpanType, DateTime? timeFrom, DateTime? timeTill)
        {
            DateTime dtFrom;
            // For every fixed span the upper bound is the local clock at the moment of the call;
            // only Range may replace it.
            DateTime dtTill = DateTime.Now;
            // Fixed spans count back from now. For Hour4 at 14:00 the window is 10:00 to 14:00;
            // for Hour24 it runs from 14:00 of the previous day to 14:00.
            switch (timeSpanType)
            {
                case TimeSpanTypeEnum.Hour1:
                    TimeSpan interval = new TimeSpan(0, 1, 0, 0);
                    dtFrom = dtTill - interval;
                    break;
                case TimeSpanTypeEnum.Hour4:
                    TimeSpan interval4 = new TimeSpan(0, 4, 0, 0);
                    dtFrom = dtTill - interval4;
                    break;
                case TimeSpanTypeEnum.Hour8:
                    TimeSpan interval8 = new TimeSpan(0, 8, 0, 0);
                    dtFrom = dtTill - interval8;
                    break;
                case TimeSpanTypeEnum.Hour24:
                    TimeSpan interval24 = new TimeSpan(1, 0, 0, 0);
                    dtFrom = dtTill - interval24;
                    break;
                case TimeSpanTypeEnum.Range:
                    // Range starts from a 24-hour default and lets each supplied bound replace its
                    // default independently. With timeFrom set and timeTill null, the window runs
                    // from timeFrom to now; with both null it is the last 24 hours. No check is
                    // made that the start precedes the end.
                    TimeSpan interval_range = new TimeSpan(1, 0, 0, 0);
                    dtFrom = dtTill - interval_range;
                    dtFrom = timeFrom ?? dtFrom;
                    dtTill = timeTill ?? dtTill;
                    break;
                // An unrecognised span type returns before the fields are written, so the thread
                // keeps its previous window.
                default:
                    return;
            }
            // Both fields are written together, and only after a recognised span type.
            dateTimeFrom = dtFrom;
            dateTimeTo = dtTill;
        }

        /// <summary>
        /// Создать объекты состояния системы для UI
        /// </summary>
        /// <param name="objectItems">Список объектов</param>
        /// <returns>Список объектов состояния системы</returns>
        public static List<State> CreateOjectStateItems(List<CustomTreeNode> objectItems)
        {
            // OrderBy is stable, so nodes with equal numbers keep their input order. The parameter
            // is rebound to a new list, leaving the caller's list in its original order. A node
            // whose Info is null makes the sort throw.
            objectItems = objectItems.OrderBy(o => o.Info.Number).ToList();

            List<State> objectStateItems = new List<State>();

            foreach (var item in objectItems)
            {
                // Each node gets exactly one State, so the result has the same count as the input,
                // in sorted order.
                State objectState = CreateObjectState(item);

                objectStateItems.Add(objectState);
            }

            return objectStateItems;
        }

        /// <summary>
        /// Создать объекты информации о состоянии для конкретной логической группы
        /// </summary>
        /// <param name="objectItems">Список объектов</param>
        /// <returns>Список объектов состояния системы</returns>
        public static List<LogicalObjectInfo> CreateLogicalObjectInfos(List<CustomTreeNode> objectItems)
        {
            // Sorted the same way as in CreateOjectStateItems, by Info.Number with a stable sort.
            objectItems = objectItems.OrderBy(o => o.Info.Number).ToList();

            List<LogicalObjectInfo> objectInfos = new List<LogicalObjectInfo>();

            foreach (var item in objectItems)
            {
                LogicalObjectInfo objectInfo = null;
                // Any exception while building one entry, including from the related-elements
                // query, is logged and that node is left out. The result may therefore be shorter
                // than the input.
                try
                {
                    Info info = CreateObjectInfo(item);
                    State state = CreateObjectState(item);

                    objectInfo = new LogicalObjectInfo()
                    {
                        ChildObjectsList = item.Info.GetRelatedElementsDown().ToList(),
                        Info = info,
                        State = state
                    };
                }
                catch (Exception ex)
                {
                    log.Error(ex);
                }

                if (objectInfo != null)
                {
                    objectInfos.Add(objectInfo);
                }
            }

            return objectInfos;
        }

        /// <summary>
        /// Builds entries only for nodes whose Info is an AccessArea, in Info.Number order. Each
        /// entry carries its assigned vertices, child elements, info and state. Other node types
        /// are skipped, and an exception from any node ends the whole call because nothing is
        /// caught here.
        /// </summary>
        public static List<AccessAreaInfo> CreateAccessAreaInfos(List<CustomTreeNode> objectItems)
        {
            objectItems = objectItems.OrderBy(o => o.Info.Number).ToList();

            List<AccessAreaInfo> objectInfos = new List<AccessAreaInfo>();

            foreach (var item in objectItems)
            {
                if (item.Info is AccessArea area)
                {
                    var areaPoints = new List<GeoPoint>();

                    foreach (Core.Gis.GeoPoint point in area.Vertices)
                    {
                        // Vertices whose IsAssigned is false are dropped. A polygon with five
                        // vertices, two of them unassigned, is sent with three points in their
                        // original order.
                        if (!point.IsAssigned)
                        {
                            continue;
                        }

                        // The GIS point's Lat and Lng become the API point's Latitude and
                        // Longitude.
                        var areaPoint = new GeoPoint()
                        {
                            Latitude = point.Lat,
                            Longitude = point.Lng
                        };
                        areaPoints.Add(areaPoint);
                    }

                    // Info and State come from the shared helpers, so their fields match the
                    // output of the other converters.
                    Info info = CreateObjectInfo(item);
                    State state = CreateObjectState(item);

                    var objectInfo = new AccessAreaInfo()
                    {
                        Vertices = areaPoints,
                        ChildObjectsList = item.Info.GetRelatedElementsDown().ToList(),
                        Info = info,
                        State = state
                    };
                    objectInfos.Add(objectInfo);
                }
            }

            return objectInfos;
        }
        /// <summary>
        /// Создать объекты с инфорамцией о координатах для функций геоинформационной системы
        /// </summary>
        /// <param name="objectItems">Список объектов</param>
        /// <returns>Список объектов состояния системы</returns>
        /// <exception cref="NullReferenceException">Error in object state creating</exception>
        public static List<GeoObjectInfo> CreateGeoObjectInfos(List<CustomTreeNode> objectItems)
        {
            // Uses the same stable sort by Info.Number as the other converters.
            objectItems = objectItems.OrderBy(o => o.Info.Number).ToList();

            List<GeoObjectInfo> objectInfos = new List<GeoObjectInfo>();

            foreach (var item in objectItems)
            {
                // Only GeoArea nodes produce entries; unlike access areas, they carry no State and
                // no child list.
                if (item.Info is GeoArea area)
                {
                    var areaPoints = new List<double[]>();

                    foreach (Core.Gis.GeoPoint point in area.Vertices)
                    {
                        if (!point.IsAssigned)
                        {
                            continue;
                        }

                        // Each vertex becomes a two-element array with latitude first and
                        // longitude second, for example {55.75, 37.62}.
                        var areaPoint = new double[] { point.Lat, point.Lng };
                        areaPoints.Add(areaPoint);
                    }

                    // Only the identity part is built; no state lookup is made for geo areas.
                    Info info = CreateObjectInfo(item);

                    var objectInfo = new GeoObjectInfo()
                    {
                        Vertices = areaPoints,
                        Info = info
                    };

                    objectInfos.Add(objectInfo);
                }
            }

            return objectInfos;
        }

        /// <summary>
        /// Создать объекты с данными о состоянии системы
        /// </summary>
        /// <param name="objectItems">Список объектов</param>
        /// <returns>Список</returns>
        /// <exception cref="NullReferenceException">Error in object state creating</exception>
        public static List<BaseStateInfo> CreateBaseInfos(List<CustomTreeNode> objectItems)
        {
            // Every node yields one entry, sorted by Info.Number. An exception from either helper
            // ends the call because nothing is caught here.
            objectItems = objectItems.OrderBy(o => o.Info.Number).ToList();

            List<BaseStateInfo> state = new List<BaseStateInfo>();

            foreach (var item in objectItems)
            {
                Info info = CreateObjectInfo(item);
                State objectState = CreateObjectState(item);

                BaseStateInfo baseState = new BaseStateInfo()
                {
                    Info = info,
                    State = objectState
                };

                state.Add(baseState);
            }

            return state;
        }
        
        /// <summary>
        /// Создать объекты с инфорамцией об элементах относительно компьютерных сущностей
        /// </summary>
        /// <param name="objectItems">Список объектов</param>
        /// <returns>Список объектов состояния системы</returns>
        /// <exception cref="NullReferenceException">Error in object state creating</exception>
        public static List<Info> CreateInfos(List<CustomTreeNode> objectItems)
        {
            // Uses the same stable ordering by Info.Number, producing only the identity part for
            // each node, with no State.
            return objectItems.OrderBy(node => node.Info.Number).Select(item => CreateObjectInfo(item)).ToList();
        }
        /// <summary>
        /// Преобразовать из цветовых кодов в цветовые составляющие, понятные для клиента CSS
        /// </summary>
        /// <param name="colorCode"></param>
        /// <returns></returns>
        public static string ConvertColorCodesToCss(string colorCode)
        {
            // Builds "rgb(R,G,B)" from the text form of a colour. For "[A=255, R=10, G=20, B=30]"
            // the result is "rgb(10,20,30)"; the alpha part is ignored. The input must contain
            // "R=", "G=" and "B=", with commas after the R and G values and "]" after the B value;
            // the method makes no checks.
            StringBuilder sb = new StringBuilder();
            sb.Append("rgb(");
            // Adding 2 skips the two characters of "R=", so the slice begins at the first digit.
            int beginindex = colorCode.IndexOf("R=", 0) + 2;
            // The +1 keeps the trailing comma inside the slice, where it serves as the separator
            // in the output. In the example above this gives "10,", and since the slice ends at
            // the comma, the following space is not copied.
            int length = colorCode.IndexOf(",", beginindex) - beginindex + 1;
            string colorInChar = colorCode.Substring(beginindex, length);
            sb.Append(colorInChar);

            // The G search starts from the beginning of the string again, giving "20," in the same
            // way.
            beginindex = colorCode.IndexOf("G=", 0) + 2;
            length = colorCode.IndexOf(",", beginindex) - beginindex + 1;
            colorInChar = colorCode.Substring(beginindex, length);
            sb.Append(colorInChar);

            beginindex = colorCode.IndexOf("B=", 0) + 2;
            // There is no +1 here: B ends at "]", which must not reach the output, so "30]" yields
            // "30".
            length = colorCode.IndexOf("]", beginindex) - beginindex;
            colorInChar = colorCode.Substring(beginindex, length);
            sb.Append(colorInChar);
            sb.Append(")");
            return sb.ToString();
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Получить объект состояния системы
        /// </summary>
        /// <param name="managmentItemEvent">Событие</param>
        /// <returns></returns>
        private static StateFlags ConvertFromManagmentItemEvent(ManagmentItemEvent managmentItemEvent)
        {
            // Each flag is true when its bit is set in the event value. An event that combines
            // WarningFire and Break sets only those two flags and leaves all the others false.
            return new StateFlags()
            {
                WarningGuard = (managmentItemEvent & ManagmentItemEvent.WarningGuard) != 0,
                WarningPanic = (managmentItemEvent & ManagmentItemEvent.WarningPanic) != 0,
                WarningCompulsion = (managmentItemEvent & ManagmentItemEvent.WarningCompulsion) != 0,
                WarningFire = (managmentItemEvent & ManagmentItemEvent.WarningFire) != 0,
                WarningFireAttension = (managmentItemEvent & ManagmentItemEvent.WarningFireAttension) != 0,
                WarningTechnological = (managmentItemEvent & ManagmentItemEvent.WarningTechnological) != 0,
                Break = (managmentItemEvent & ManagmentItemEvent.Break) != 0,
                DelaysGuardOn = (managmentItemEvent & ManagmentItemEvent.DelaysGuardOn) != 0,
                DelaysDelay = (managmentItemEvent & ManagmentItemEvent.DelaysDelay) != 0,
                DelaysReGuard = (managmentItemEvent & ManagmentItemEvent.DelaysReGuard) != 0,
                DisrepairsDisrepair = (managmentItemEvent & ManagmentItemEvent.DisrepairsDisrepair) != 0,
                DisrepairsBreaking = (managmentItemEvent & ManagmentItemEvent.DisrepairsBreaking) != 0,
                DisrepairsRound = (managmentItemEvent & ManagmentItemEvent.DisrepairsRound) != 0,
                Activation = (managmentItemEvent & ManagmentItemEvent.Activation) != 0,
                Block = (managmentItemEvent & ManagmentItemEvent.Block) != 0,
                ExtiguisherZoneFire = (managmentItemEvent & ManagmentItemEvent.ExtiguisherZoneFire) != 0,
                SuccessfulStart = (managmentItemEvent & ManagmentItemEvent.SuccessfulStart) != 0,
            };
        }

        /// <summary>
        /// Создать базовый объект
        /// </summary>
        /// <param name="objectItem">Элемент objectItem</param>
        /// <returns>Базовый объект</returns>
        private static Info CreateObjectInfo(CustomTreeNode objectItem)
        {
            // Name takes the node's CustomKey and Description takes its CustomName; Type and
            // Subtype are sent as the integer values of their enums.
            return new Info()
            {
                ObjectGuid = objectItem.Guid,
                Number = objectItem.Info.Number,
                Name = objectItem.CustomKey,
                Description = objectItem.CustomName,
                Type = (int)objectItem.Info.Type,
                Subtype = (int)objectItem.Info.SubType
            };
        }

        /// <summary>
        /// Создать базовый объект
        /// </summary>
        /// <param name="objectItem">Элемент objectItem</param>
        /// <returns>Базовый объект</returns>
        private static State CreateObjectState(CustomTreeNode objectItem)
        {
            State state;

            // Nodes with no management interface, or with an EmptyManagment one, take the else
            // branch and get a neutral state.
            if (objectItem.Info.GetManagmentInterface() != null && !(objectItem.Info.GetManagmentInterface() is EmptyManagment))
            {
                // The colour comes from the brush chosen for the node's condition. Its ToString
                // text is parsed by ConvertColorCodesToCss, so this depends on that text
                // containing R=, G= and B= parts.
                string objectStateCssColor = ConvertColorCodesToCss(ManagmentUtils.GetBrushByConditions(objectItem.Info.GetManagmentInterface().ManagmentItemCondition).ToString());
                var state_item = objectItem.Info.GetManagmentInterface();
                var event_guid = objectItem.Info.GetManagmentInterface().ManagmentItemEvent;
                var state_string = (objectItem.Info.GetManagmentInterface().GetStatusObject());
                var code = objectItem.Info.GetManagmentInterface().ManagmentItemCondition;
                // "Normal" is the fallback text when the interface returns no status object;
                // otherwise the status object's ToString is sent.
                string objectState = "Normal";
                if (objectItem.Info.GetManagmentInterface().GetStatusObject() != null)
                {
                    objectState = objectItem.Info.GetManagmentInterface().GetStatusObject().ToString();
                }

                // ObjectStateCode is the integer value of the condition that also selects the
                // colour, and Flags are decoded from the interface's event bits.
                state = new State()
                {
                    ObjectGuid = objectItem.Guid,
                    Flags = ConvertFromManagmentItemEvent(objectItem.Info.GetManagmentInterface().ManagmentItemEvent),
                    ObjectState = objectState,
                    ObjectStateCode = (int)objectItem.Info.GetManagmentInterface().ManagmentItemCondition,
                    ObjectStateCssColor = objectStateCssColor
                };
            }
            else
            {
                // The neutral state has no flags, the text "None", code 0 and a white colour, so
                // clients can tell an unmanaged node from one that reports "Normal".
                state = new State()
                {
                    ObjectGuid = objectItem.Guid,
                    Flags = new StateFlags(),
                    ObjectState = "None",
                    ObjectStateCode = 0,
                    ObjectStateCssColor = "rgb(255,255,255)"
                };
            }

            return state;
        }

        #region API analog values methods

        /// <summary>
        /// Конвертация информации в объекты API
        /// </summary>
        /// <param name="analogValuesList">Список аналоговых значений</param>
        /// <returns>Список конвертированных объектов</returns>
        public static List<AnalogValuesObject> ConvertAnalogValuesDataToAnalogValuesBaseModel(List<AnalogValuesData> analogValuesList)
        {
            // Each reading becomes one pair of AvInfo and AvState, both built from the same item.
            List<AnalogValuesObject> mygeodataList = new List<AnalogValuesObject>();

            foreach (var item in analogValuesList)
            {
                // An InvalidOperationException while building a pair drops just that reading,
                // which is traced, and the loop continues; other exceptions leave the method.
                try
                {
                    mygeodataList.Add(new AnalogValuesObject()
                    {
                        AvInfo = ConvertAnalogValuesDataToAvInfo(item),
                        AvState = ConvertAnalogValuesDataToAvState(item),
                    });
                }
                catch (System.InvalidOperationException e)
                {
                    System.Diagnostics.Trace.TraceError("AnalogValues creating.");
                    System.Diagnostics.Trace.TraceError(e.Message);
                    System.Diagnostics.Trace.TraceError(e.StackTrace);
                }
            }

            return mygeodataList;
        }

        /// <summary>
        /// Конвертировать данные автоматики в массив информации об аналоговых величинах
        /// </summary>
        /// <param name="analogValuesList">Каноническая информация об аналоговых данных</param>
        /// <returns>Массив конвертированных объектов</returns>
        public static AnalogValuesInfo[] ConvertAnalogValuesDataToAnalogValsInfo(this IEnumerable<AnalogValuesData> analogValuesList)
        {
            try
            { 
                // A null source yields an empty array. Because ToArray runs inside the try, an
                // InvalidOperationException from any item makes the whole call return an empty
                // array rather than a partial one.
                return analogValuesList?.Select(ConvertAnalogValuesDataToAvInfo).ToArray() ?? Array.Empty<AnalogValuesInfo>();
            }
            catch (System.InvalidOperationException e)
            {
                System.Diagnostics.Trace.TraceError("AnalogValsInfos creating.");
                System.Diagnostics.Trace.TraceError(e.Message);
                System.Diagnostics.Trace.TraceError(e.StackTrace);
            }

            // Reached only after an InvalidOperationException has been caught and traced.
            return Array.Empty<AnalogValuesInfo>(); ;
        }

        /// <summary>
        /// Конвертировать данные автоматики в массив информации об аналоговых величинах
        /// </summary>
        /// <param name="analogValuesList">Каноническая информация об аналоговых данных</param>
        /// <returns>Массив конвертированных объектов</returns>
        public static AnalogValuesState[] ConvertAnalogValuesDataToAnalogValsState(this IEnumerable<AnalogValuesData> analogValuesList)
        {
            try 
            { 
                // Follows the same rules as ConvertAnalogValuesDataToAnalogValsInfo: null gives an
                // empty array, and a single InvalidOperationException empties the whole result.
                return analogValuesList?.Select(ConvertAnalogValuesDataToAvState).ToArray() ?? Array.Empty<AnalogValuesState>();
            }
            catch (System.InvalidOperationException e)
            {
                System.Diagnostics.Trace.TraceError("AnalogValsStates creating.");
                System.Diagnostics.Trace.TraceError(e.Message);
                System.Diagnostics.Trace.TraceError(e.StackTrace);
            }

            return Array.Empty<AnalogValuesState>();;
        }

        /// <summary>
        /// Конвертировать информацию об аналоговых величинах в базовую информацию
        /// </summary>
        /// <param name="ananlogValues">Каноническая информация об аналоговых данных</param>
        /// <returns>Конвертированная информация об объекте</returns>
        private static AnalogValuesInfo ConvertAnalogValuesDataToAvInfo(AnalogValuesData ananlogValues)
        {
            // Copies the descriptive side of a reading field for field. SensorIcon becomes Icon
            // and Parent becomes RadioParent; all other names match.
            return new AnalogValuesInfo()
            {
                ObjectGuid = ananlogValues.ObjectGuid,
                Segment = ananlogValues.Segment,
                Device = ananlogValues.Device,
                Sensor = ananlogValues.Sensor,
                Icon = ananlogValues.SensorIcon,
                SensorType = ananlogValues.SensorType,
                Partition = ananlogValues.Partition,
                RadioParent = ananlogValues.Parent,
                TypeAnalog1 = ananlogValues.TypeAnalog1,
                TypeAnalog2 = ananlogValues.TypeAnalog2,
                TypeAnalog3 = ananlogValues.TypeAnalog3,
                TypeAnalog4 = ananlogValues.TypeAnalog4,

                Number = ananlogValues.Number,
                Name = ananlogValues.Name,
                Description = ananlogValues.Description,
                Type = ananlogValues.Type,
                Subtype = ananlogValues.Subtype
            };
        }

        /// <summary>
        /// Конвертировать информацию об аналоговых величинах в базовую информацию
        /// </summary>
        /// <param name="ananlogValues">Каноническая информация об аналоговых данных</param>
        /// <returns>Конвертированная информация об объекте</returns>
        private static AnalogValuesState ConvertAnalogValuesDataToAvState(AnalogValuesData ananlogValues)
        {
            // Copies the changing side of a reading: the measured values, their colours and
            // TimePoint. It is keyed by the same ObjectGuid as the info part, so the two can be
            // matched.
            return new AnalogValuesState()
            {
                ObjectGuid = ananlogValues.ObjectGuid,
                Actuality = ananlogValues.Actuality,
                ActualityColor = ananlogValues.ActualityColor,
                OP = ananlogValues.OP,
                OPcolor = ananlogValues.OPcolor,
                RP = ananlogValues.RP,
                RPcolor = ananlogValues.RPcolor,
                Fault = ananlogValues.Fault,
                FaultColor = ananlogValues.FaultColor,
                DV = ananlogValues.DV,
                DVcolor = ananlogValues.DVcolor,
                Temp = ananlogValues.Temp,
                Analog1 = ananlogValues.Analog1,
                Analog1ForeColor = ananlogValues.Analog1ForeColor,
                Analog2 = ananlogValues.Analog2,
                Analog2ForeColor = ananlogValues.Analog2ForeColor,
                Analog3 = ananlogValues.Analog3,
                Analog3ForeColor = ananlogValues.Analog3ForeColor,
                Analog4 = ananlogValues.Analog4,
                Analog4ForeColor = ananlogValues.Analog4ForeColor,
                TimePoint = ananlogValues.TimePoint
            };
        }
        #endregion


        #region Light schema methods

        /// <summary>
        /// Copies Id, Name, ParentId and Scale of each schema into an API object, in input order,
        /// with the parent links passed through unchanged.
        /// </summary>
        public static List<LightSchemaDtoInfo> ConvertLightSchemaDtoToInfo(List<LightSchemaDto> allSchemas)
        {
            var data = new List<LightSchemaDtoInfo>();

            foreach (var item in allSchemas)
            {
                var sch = new LightSchemaDtoInfo()
                {
                    Id = item.Id,
                    Name = item.Name,
                    ParentId = item.ParentId,
                    Scale = item.Scale
                };

                data.Add(sch);
            }

            return data;
        }

        /// <summary>
        /// Produces one API entry per schema object, with its identity and X, Y, Z position, in
        /// input order.
        /// </summary>
        public static List<SchemaDeviceInfo> CreateSchemaDeviceInfos(List<LightSchemaObjectDto> items)
        {
            List<SchemaDeviceInfo> schemaDeviceInfos = new List<SchemaDeviceInfo>();

            foreach (var item in items)
            {
                var schema = new SchemaDeviceInfo()
                {
                    ObjectGuid = item.ObjectGuid,
                    Number = item.Number,
                    Name = item.Name,
                    Description = item.Description,
                    X = item.X,
                    Y = item.Y,
                    Z = item.Z
                };

                schemaDeviceInfos.Add(schema);
            }

            return schemaDeviceInfos;
        }

        /// <summary>
        /// Null input gives null rather than an empty object, so callers must handle a null result.
        /// </summary>
        public static ViewerSchemaGeoLinksInfo CreateSchemaGeoLinkInfos(ViewerSchemaGeoLinks viewerSchemaGeoLinks)
        {
            if (viewerSchemaGeoLinks == null)
            {
                return null;
            }

            var data = new ViewerSchemaGeoLinksInfo();
            var dataDevices = new List<SchemaGeoLinkInfo>();
            data.SchemaId = viewerSchemaGeoLinks.SchemaId;
            // Each link pairs a point on the schema with a latitude and longitude. The links are
            // copied in order into a new list, which is attached to the result after the loop.
            foreach (var item in viewerSchemaGeoLinks.SchemaGeoLinks)
            {
                var schema = new SchemaGeoLinkInfo()
                {
                    SchemaX = item.SchemaX,
                    SchemaY = item.SchemaY,
                    Latitude = item.Latitude,
                    Longitude = item.Longitude
                };

                dataDevices.Add(schema);
            }
            data.SchemaGeoLinks = dataDevices;
            return data;
        }

        #endregion Light schema methods

        #region User group API

        public static List<UserGroupInfo> GetUserGroupApiInfos(List<CustomTreeNode> userGroups)
        {
            // Null input is rejected; an empty list gives an empty result.
            if (userGroups == null)
            {
                throw new ArgumentNullException(nameof(userGroups));
            }

            var apiUserGroups = new List<UserGroupInfo>();
            foreach (var userGroup in userGroups)
            {
                // Only HWUserGroup nodes are converted; other node types are skipped silently.
                if (userGroup.Info is HWUserGroup webUserGroup)
                {
                    // Allowed partitions and relay groups are sent only as lists of their GUIDs.
                    var partitions = webUserGroup.AllowPartitions.Select(item => item.Guid).ToList();
                    var relays = webUserGroup.AllowRelayGroups.Select(item => item.Guid).ToList();

                    // RelayGroupsAllowEnable is taken from RelayGroupOff, and
                    // RelayGroupsAllowActivate from RelayGroupStop. ConvertUserGroupProperies maps
                    // them back the same way, so a change to either pairing must be mirrored
                    // there. The action values are cast from their stored numbers to
                    // CardActionsEnum.
                    var apiUserGroup = new UserGroupInfo()
                    {
                        ObjectGuid = userGroup.Guid,
                        Description = webUserGroup.Name,
                        Number = webUserGroup.Number,
                        AllowPartitions = partitions,
                        PartitionsAllowGuardOn = webUserGroup.GroupGuardOn,
                        PartitionsAllowGuardOff = webUserGroup.GroupGuardOff,
                        PartitionsAllowResetAlarm = webUserGroup.GroupResetAlarm,
                        PartitionsAllowRearming = webUserGroup.GroupGuardReOn,
                        PartitionsAllowForcedGuardOff = webUserGroup.ForsedOffGuard,
                        AllowRelayGroups = relays,
                        RelayGroupsAllowEnable = webUserGroup.RelayGroupOff,
                        RelayGroupsAllowActivate = webUserGroup.RelayGroupStop,
                        СonfigEnable = webUserGroup.ConfigEnable,
                        ConfigIdentific = webUserGroup.ConfigIdentific,
                        ServiceEnable = webUserGroup.ServiceEnable,
                        DoubleAction = (CardActionsEnum)webUserGroup.DoubleAction,
                        SimpleAction = (CardActionsEnum)webUserGroup.SimpleAction
                    };

                    apiUserGroups.Add(apiUserGroup);
                }
            }

            return apiUserGroups;
        }

        #endregion User group API

        #region Web user API

        public static List<UserInfo> GetUserInfos(List<CustomTreeNode> userNodes)
        {
            // Null input is rejected; only HWUser nodes produce entries.
            if (userNodes == null)
            {
                throw new ArgumentNullException(nameof(userNodes));
            }

            List<UserInfo> apiUsers = new List<UserInfo>();
            foreach (var webUser in userNodes)
            {
                if (webUser.Info is HWUser user)
                {
                    // These defaults are sent when the user does not implement IWebHwUserInfo:
                    // empty device and area lists and an empty web password.
                    var accessDevices = new List<Guid>();
                    var accessAreas = new List<Guid>();
                    var webPassword = string.Empty;
                    var apiUser = new UserInfo();
                    var webUserExtTemp = user as IWebHwUserInfo;
                    if (webUserExtTemp != null )
                    {
                        accessDevices = webUserExtTemp.AllowDevices.Select(item => item.Guid).ToList();
                        accessAreas = webUserExtTemp.AccessAreasList.ToList();
                        // A non-empty web password is replaced by seven asterisks, and an empty or
                        // null one stays empty, so clients can only see whether a password is set.
                        webPassword = !string.IsNullOrEmpty(webUserExtTemp.WebPassword) ? "*******" : string.Empty;
                    }

                    // ObjectGuid comes from the tree node, while Description comes from the user's
                    // Name.
                    apiUser.ObjectGuid = webUser.Guid;
                    apiUser.Description = user.Name;
                    apiUser.Number = user.Number;
                    apiUser.Login = user.Login;
                    apiUser.PasswordType = user.PasswordType;
                    // The main password is masked the same way as the web password.
                    apiUser.Password = !string.IsNullOrEmpty(user.Password) ? "*******" : string.Empty;
                    apiUser.WebPassword = webPassword;
                    apiUser.AccessAreasList = accessAreas;
                    apiUser.AllowDevices = accessDevices;

                    apiUsers.Add(apiUser);
                }
            }

            return apiUsers;
        }

        public static HWUser ConvertUserInfo(UserInfo userInfo)
        {
            // Gets a user object from the device factory by its key. If the factory does not
            // return an HWUser, the method returns null and nothing is copied.
            var user = ApplicationManager.Instance.GetDevFactory().GetCustomInfoByKey("Пользователь") as HWUser;
            if (user != null)
            {
                var dataController = ApplicationManager.Instance.GetDataController();

                user.Name = userInfo.Description;
                // The API number is written to both UserNumber and Number.
                user.UserNumber = userInfo.Number;
                user.Number = userInfo.Number;
                user.Login = userInfo.Login;
                user.PasswordType = userInfo.PasswordType;
                // The password is stored exactly as received in the API object.
                user.Password = userInfo.Password;
                var webUser = user as IWebHwUserInfo;
                if (webUser != null)
                {
                    webUser.WebPassword = userInfo.WebPassword;

                    // Each list is optional, and a null one leaves the user's list untouched. Only
                    // GUIDs that the data controller resolves to a node are added, so three area
                    // GUIDs with one unknown yield two stored. Items are appended to whatever the
                    // factory object already holds.
                    if (userInfo.AccessAreasList != null)
                    {
                        foreach (var item in userInfo.AccessAreasList)
                        {
                            if (dataController.GetNode(null, item) != null)
                            {
                                webUser.AccessAreasList.Add(item);
                            }
                        }
                    }

                    if (userInfo.AllowDevices != null)
                    {
                        foreach (var item in userInfo.AllowDevices)
                        {
                            if (dataController.GetNode(null, item) != null)
                            {
                                // Devices are stored wrapped as IndicatedItem, whereas areas are
                                // stored as plain GUIDs.
                                webUser.AllowDevices.Add(new Core.IndicatedItems.IndicatedItem(item));
                            }
                        }
                    }
                }
            }

            return user;
        }

        #endregion Web user API

        #region Commands

        /// <summary>
        /// Конвертирует объект АПИ во внутренний объект
        /// </summary>
        /// <param name="userGroupInfo"></param>
        /// <returns></returns>
        public static HWUserGroup ConvertUserGroupInfo(UserGroupInfo userGroupInfo)
        {
            // Uses the factory key for an ordinary user group; null is returned when the factory
            // gives no HWUserGroup.
            var userGroup = ApplicationManager.Instance.GetDevFactory().GetCustomInfoByKey("Группа пользователей") as HWUserGroup;
            if (userGroup != null)
            {
                ConvertUserGroupProperies(userGroupInfo, userGroup);
            }

            return userGroup;
        }

        /// <summary>
        /// Конвертирует объект АПИ во внутренний объект
        /// </summary>
        /// <param name="userGroupInfo"></param>
        /// <returns></returns>
        public static HWUserGroup ConvertSysUserGroupInfo(UserGroupInfo userGroupInfo)
        {
            // Differs from ConvertUserGroupInfo only in the factory key, which selects the system
            // user group type; the property copy is shared.
            var userGroup = ApplicationManager.Instance.GetDevFactory().GetCustomInfoByKey("Группа системных пользователей") as HWUserGroup;
            if (userGroup != null)
            {
                ConvertUserGroupProperies(userGroupInfo, userGroup);
            }

            return userGroup;
        }

        /// <summary>
        /// Переносит свойства объекта АПИ во внутренний объект
        /// </summary>
        /// <param name="sourceUserGroupInfo"></param>
        /// <param name="destination"></param>
        private static void ConvertUserGroupProperies(UserGroupInfo sourceUserGroupInfo, HWUserGroup destination)
        {
            // A null destination makes the method return with no effect.
            if (destination != null)
            {
                var dataController = ApplicationManager.Instance.GetDataController();

                // The API Description goes to Name, the reverse of the mapping in
                // GetUserGroupApiInfos.
                destination.Name = sourceUserGroupInfo.Description;

                // The partition and relay lists are rebuilt and assigned, replacing any the
                // destination already had, and GUIDs with no node in the data controller are
                // dropped. A null AllowPartitions or AllowRelayGroups in the source makes its loop
                // throw.
                var partitions = new NotifyList<Core.IndicatedItems.IndicatedItem>();
                foreach (var item in sourceUserGroupInfo.AllowPartitions)
                {
                    if (dataController.GetNode(null, item) != null)
                    {
                        partitions.Add(new Core.IndicatedItems.IndicatedItem(item));
                    }
                }
                destination.AllowPartitions = partitions;
                // The number and the partition permission flags are copied directly, mirroring the
                // names used in GetUserGroupApiInfos.
                destination.Number = sourceUserGroupInfo.Number;
                destination.GroupGuardOn = sourceUserGroupInfo.PartitionsAllowGuardOn;
                destination.GroupGuardOff = sourceUserGroupInfo.PartitionsAllowGuardOff;
                destination.GroupGuardReOn = sourceUserGroupInfo.PartitionsAllowRearming;
                destination.GroupResetAlarm = sourceUserGroupInfo.PartitionsAllowResetAlarm;
                destination.ForsedOffGuard = sourceUserGroupInfo.PartitionsAllowForcedGuardOff;

                var relayGroups = new NotifyList<Core.IndicatedItems.IndicatedItem> ();
                foreach (var item in sourceUserGroupInfo.AllowRelayGroups)
                {
                    if (dataController.GetNode(null, item) != null)
                    {
                        relayGroups.Add(new Core.IndicatedItems.IndicatedItem(item));
                    }
                }
                destination.AllowRelayGroups = relayGroups;
                destination.RelayGroupOff = sourceUserGroupInfo.RelayGroupsAllowEnable;
                destination.RelayGroupStop = sourceUserGroupInfo.RelayGroupsAllowActivate;
                destination.ConfigIdentific = sourceUserGroupInfo.ConfigIdentific;
                destination.ServiceEnable = sourceUserGroupInfo.ServiceEnable;
                destination.ConfigEnable = sourceUserGroupInfo.СonfigEnable;
                // The action enums are narrowed to byte, the reverse of the cast in
                // GetUserGroupApiInfos.
                destination.SimpleAction = (byte)sourceUserGroupInfo.SimpleAction;
                destination.DoubleAction = (byte)sourceUserGroupInfo.DoubleAction;
            }
        }

        #endregion Commands

        #endregion Private methods

    }
}
