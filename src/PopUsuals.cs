/*
 * Extension that merges a DICOM date tag and time tag into one nullable DateTime.
 */
using System;
using Dicom;

namespace Pop
{
    static class PopUsuals
    {
        public static DateTime? DateTimeFromDicomObject(this IDicomObject _object, TagType _datetag, TagType _timetag )
        {
            DateTime? date = null;
            var day = _object.Get<DateTime>(_datetag);
            // A default date means missing and gives null; a default time keeps the date alone,
            // and fractions of a second from the time are dropped.
            if (day != default(DateTime))
            {
                var time = _object.Get<DateTime>(_timetag);
                if (time != default(DateTime))
                {
                    date = new DateTime(day.Year, day.Month, day.Day, time.Hour, time.Minute, time.Second,
                        day.Kind);
                }
                else
                    date = day;
            }

            return date;
        }

    }
}
