/*
 * Pairs a timestamp with a ChroneData payload; both are set by the constructor and stay mutable
 * afterwards.
 */
using BO_Chrone;
using System;
using System.Data.Common;

namespace ChroneService
{
    class PythonDataRead
    {
        public PythonDataRead(DateTime dateTime, ChroneData data)
        {
            DateTime = dateTime;
            Data = data;
        }

        public DateTime DateTime { get; set; }
        public ChroneData Data { get; set; }
    }
}
