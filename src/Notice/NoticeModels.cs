/*
 * Defines the notice payloads that NoticeUtils serializes to JSON and broadcasts. The base class
 * carries identity, type, sender, receiver and time fields, and Critical adds patient and test
 * details for critical-value alerts.
 */
using System;

namespace IxviTra.Adapter.BizComponent.ORU.Notice
{
    public class NoticeModelBase
    {
        public string NoticeType
        {
            get;
            set;
        }

        public string NoticeId
        {
            get;
            set;
        }

        public string SendEmpNo
        {
            get;
            set;
        }

        /// <summary>
        /// ReceiveType and RecObjectId together name who should receive the notice, and
        /// SendCriticalMsg always sets them as a pair.
        /// </summary>
        public NoticeReceiveType ReceiveType
        {
            get;
            set;
        }

        public string RecObjectId
        {
            get;
            set;
        }

        public string RecObjectId2
        {
            get;
            set;
        }

        public DateTime SysTime
        {
            get;
            set;
        }

        public NoticeModelBase()
        {
            // Every instance gets a fresh 32-character hex GUID without hyphens, and Broadcast
            // returns this value as the message id.
            NoticeId = Guid.NewGuid().ToString("N");
        }

        public void SetDefaultValues()
        {
            // Overwrites SysTime with the local time. Broadcast calls this just before
            // serializing, so any value set earlier is replaced.
            SysTime = DateTime.Now;
        }
    }

    
    public class Critical : NoticeModelBase
    {
        public Critical()
        {
            // The base constructor runs first and assigns NoticeId; this one then fixes NoticeType
            // for every critical notice.
            NoticeType = "Critical";
        }
        public string LinkNo
        {
            get;
            set;
        }

        public string ChartNo
        {
            get;
            set;
        }

        public string VisitNo
        {
            get;
            set;
        }
        public string Bed
        {
            get;
            set;
        }
        public string PtName
        {
            get;
            set;
        }
        public string CrtDescription
        {
            get;
            set;
        }
        public string TestId
        {
            get;
            set;
        }
        public string ChineseName
        {
            get;
            set;
        }
    }
}
