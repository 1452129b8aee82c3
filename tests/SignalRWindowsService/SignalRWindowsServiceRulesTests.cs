/*
 * Calls the service's helpers directly, with no hub or connection. It checks the analog converters
 * at the ends of their scales, the colours and sounds chosen by event type and flag, the time
 * range worked out for a track request, including two threads computing at once, the conversion of
 * colours to CSS, and the expiry of registered command callbacks.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using Core.Managment;
using Engine.Managment;
using SignalRWindowsService.AnalogValues;
using SignalRWindowsService.Common;
using SignalRWindowsService.EventPanel;
using Telvanor.StreletzIntegral.Api.Types;
using Xunit;

namespace Tests.SignalRWindowsService
{
    // 010_SignalRWindowsService: the rules under its pushes and command results, called directly.
    public class SignalRWindowsServiceRulesTests
    {
        [Fact]
        public void AnalogConvertersAtTheEdgesOfTheirScales()
        {
            Assert.Equal(-40f, AnalogConverters.AnalogTemperatureToValue(2));
            Assert.Equal(5.5f, AnalogConverters.AnalogTemperatureToValue(40));
            // Compared to three decimal places, since the converted value need not be exact.
            Assert.Equal(105f, AnalogConverters.AnalogTemperatureToValue(255), 3);

            Assert.Equal(-5, AnalogConverters.TemperatureToValue(0x0));
            Assert.Equal(-40, AnalogConverters.TemperatureToValue(0x7));
            Assert.Equal(0, AnalogConverters.TemperatureToValue(0x8));
            Assert.Equal(35, AnalogConverters.TemperatureToValue(0xF));
            // A code past the four-bit range comes back as its own value, 16.
            Assert.Equal(16, AnalogConverters.TemperatureToValue(0x10));

            Assert.Equal("<=2,7 В", AnalogConverters.BatteryToString(0x0));
            // Built with the current culture, the same way the converter formats the voltage.
            Assert.Equal(string.Format("{0:F1} В", 4.1f), AnalogConverters.BatteryToString(0xF));
            // A code past the scale gives an error text that carries the code, and its value is 0.
            Assert.Equal("Ошибка (16)", AnalogConverters.BatteryToString(0x10));
            Assert.Equal(2.7f, AnalogConverters.BatteryToValue(0x1), 3);
            Assert.Equal(0f, AnalogConverters.BatteryToValue(0x10));
        }

        [Fact]
        public void NotificationHelperColoursAndSoundsByEventType()
        {
            const string alarm = "red", fault = "rgb(255, 204, 102)", software = "rgb(204, 204, 153)", normal = "white";
            Assert.Equal(alarm, NotificationHelper.GetColorByEvent(8, false));
            Assert.Equal(normal, NotificationHelper.GetColorByEvent(11, false));
            Assert.Equal(alarm, NotificationHelper.GetColorByEvent(103, false));
            Assert.Equal(fault, NotificationHelper.GetColorByEvent(62, false));
            Assert.Equal(normal, NotificationHelper.GetColorByEvent(63, false));
            // Numbers outside the known event range, below or above it, get the software colour.
            Assert.Equal(software, NotificationHelper.GetColorByEvent(-1, false));
            Assert.Equal(software, NotificationHelper.GetColorByEvent(1000, false));
            // With the second argument true the same numbers map differently: 1 is an alarm, while
            // 12 falls back to normal.
            Assert.Equal(alarm, NotificationHelper.GetColorByEvent(1, true));
            Assert.Equal(fault, NotificationHelper.GetColorByEvent(59, true));
            Assert.Equal(normal, NotificationHelper.GetColorByEvent(12, true));

            // The sounds come from configuration parameters, so these are set before the lookups.
            Telvanor.Configuration.Configuration.Instance.SetParameter("SoundNotificationOnAlarm", "alarm.wav");
            Telvanor.Configuration.Configuration.Instance.SetParameter("SoundNotificationOnFault", "fault.wav");
            Assert.Equal("alarm.wav", NotificationHelper.GetSoundByEvent(12, false));
            Assert.Equal("fault.wav", NotificationHelper.GetSoundByEvent(58, true));
            // An event with no matching sound gives an empty string, not null.
            Assert.Equal("", NotificationHelper.GetSoundByEvent(0, false));
        }

        [Fact]
        public void CalcFromAndToDatesByTimeSpanType()
        {
            var before = DateTime.Now;
            var hour = new GeoDeviceTrackInfoRes { TimeSpanType = TimeSpanTypeEnum.Hour1 };
            Utilities.FormTimeFromAndToParameters(hour);
            // Hour1 ends the range at the present moment, between the two reads of the clock.
            Assert.InRange(hour.TimeTill.Value, before, DateTime.Now);
            Assert.Equal(TimeSpan.FromHours(1), hour.TimeTill - hour.TimeFrom);

            var from = new DateTime(2024, 5, 1, 10, 0, 0);
            var range = new GeoDeviceTrackInfoRes { TimeSpanType = TimeSpanTypeEnum.Range, TimeFrom = from, TimeTill = from.AddHours(2) };
            Utilities.FormTimeFromAndToParameters(range);
            Assert.Equal(from, range.TimeFrom);
            Assert.Equal(from.AddHours(2), range.TimeTill);

            var open = new GeoDeviceTrackInfoRes { TimeSpanType = TimeSpanTypeEnum.Range };
            Utilities.FormTimeFromAndToParameters(open);
            // A Range with neither end given still gets a span of one day.
            Assert.Equal(TimeSpan.FromDays(1), open.TimeTill - open.TimeFrom);
        }

        [Fact]
        public void CalcFromAndToDatesKeepsConcurrentRequestsApart()
        {
            // Two track requests on two hub threads, each for its own range.
            var first = new DateTime(2024, 5, 1, 10, 0, 0);
            var second = new DateTime(2024, 6, 1, 10, 0, 0);
            var mixed = 0;
            // The barrier releases both threads together, so their million calls each overlap as
            // much as possible.
            var start = new Barrier(2);
            var threads = new[] { first, second }.Select(from => new Thread(() =>
            {
                start.SignalAndWait();
                for (var i = 0; i < 1000000; i++)
                {
                    var range = new GeoDeviceTrackInfoRes { TimeSpanType = TimeSpanTypeEnum.Range, TimeFrom = from, TimeTill = from.AddHours(2) };
                    Utilities.FormTimeFromAndToParameters(range);
                    // Any call that hands back the other thread's dates is counted; the count is
                    // atomic because both threads write it.
                    if (range.TimeFrom != from || range.TimeTill != from.AddHours(2))
                        Interlocked.Increment(ref mixed);
                }
            })).ToList();
            threads.ForEach(t => t.Start());
            threads.ForEach(t => t.Join());
            Assert.Equal(0, mixed);
        }

        [Fact]
        public void ConvertColorCodesToCssReadsTheEngineColours()
        {
            Assert.Equal("rgb(255,69,0)", Utilities.ConvertColorCodesToCss(ManagmentUtils.GetBrushByConditions(ManagmentItemCondition.NotReady).ToString()));
            Assert.Equal("rgb(255,255,255)", Utilities.ConvertColorCodesToCss(ManagmentUtils.GetBrushByConditions((ManagmentItemCondition)2).ToString()));
            // The converter must read both the engine brush's string and System.Drawing.Color's
            // ToString form; this Color has alpha 255 because the three-argument FromArgb fills it
            // in.
            Assert.Equal("rgb(0,128,7)", Utilities.ConvertColorCodesToCss(Color.FromArgb(0, 128, 7).ToString()));
        }

        [Fact]
        public void CommandCallbackAcceptorDropsExpiredEntries()
        {
            // Disposing the acceptor at the end of the block releases whatever it holds for
            // expiry.
            using (var acceptor = new CommandCallbackAcceptor())
            {
                var expiring = Guid.NewGuid();
                var tooShort = Guid.NewGuid();
                acceptor.RegisterCallbackExpectator(expiring, "first", "OnApplySystem", 5000);
                // Under 5 s: the full 30 minutes instead.
                acceptor.RegisterCallbackExpectator(tooShort, "second", "OnApplySystem", 1000);

                // 5,6 s passes the first entry's 5 s but not the 30 minutes given to the second.
                Thread.Sleep(5600);
                Assert.Null(acceptor.CaptureCallbackExpectator(expiring));
                Assert.Equal("second", acceptor.CaptureCallbackExpectator(tooShort).ConnectionId);
                // Capturing removes the entry, so a second capture finds nothing.
                Assert.Null(acceptor.CaptureCallbackExpectator(tooShort));
            }
        }
    }
}
