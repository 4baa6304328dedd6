/*
 * Plain property bags with no logic, read by ExamReportComplete and SendCriticalMsg. Under the row
 * mapper in IL.Common, a column fills the property of the same name in any case. A column with no
 * property, or a null value, leaves that property null.
 */
namespace IxviTra.Adapter.ReceiveToSIModel
{
    /// <summary>
    /// Each entity is a row of the HealthCare table of its name less "Entity", with the columns
    /// that the component reads.
    /// </summary>
    public class MedOrderEntity
    {
        /// <summary>
        /// The tests also build this by hand to choose the visit, department and visit doctor that
        /// SendCriticalMsg routes to.
        /// </summary>
        public string VisitNo
        {
            get; set;
        }

        public string PtDepartNo
        {
            get; set;
        }

        public string VsDrNo
        {
            get; set;
        }
    }

    public class MedItemEntity
    {
        public string ItemCode
        {
            get; set;
        }

        public string ItemName
        {
            get; set;
        }
    }

    public class ExamApplyMtEntity
    {
        public string ApplyNo
        {
            get; set;
        }
    }

    public class EmployeeEntity
    {
        public string EmpNo
        {
            get; set;
        }
    }

    public class ExamReportEntity
    {
        public string ReportNo
        {
            get; set;
        }
    }

    public class VisitRecordEntity
    {
        public string VisitNo
        {
            get; set;
        }

        public string ChartNo
        {
            get; set;
        }

        public string PtName
        {
            get; set;
        }

        /// <summary>
        /// Passed to SendCriticalMsg as the patient type; the tests use "I" for inpatient and "O"
        /// for outpatient.
        /// </summary>
        public string PtType
        {
            get; set;
        }

        public string BedNo
        {
            get; set;
        }
    }
}
