/*
 * Turns an ORU^R01 exam result into one ExamReport row and, for flagged observations,
 * critical-value notices. ExamReportComplete looks up the application by the order's item number
 * and chooses an UPDATE or an INSERT. It then adds the parameters both statements share after the
 * branch and runs the command. Only after the write does it scan the observations for the "AA"
 * flag. The report number it holds becomes each notice's LinkNo, and ObservationText supplies both
 * the stored texts and each notice's description.
 */
using IL.Common;
using IxviTra.Adapter.ReceiveToSIModel;
using Microsoft.Practices.EnterpriseLibrary.Data;
using NHapi.Model.V24.Message;
using NHapi.Model.V24.Group;
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
namespace IxviTra.Adapter.BizComponent.ORU
{
    public partial class BizComponent_ORU
    {
        /// <summary>
        /// Stores the report of the first order for the exam application of its item (ORC-2): the
        /// first observation is the findings (检查所见), the second the impression (诊断意见). A
        /// live report of the application is revised in place. Each observation flagged "AA" sends
        /// a critical-value notice to the attending doctor, then as the site settings say.
        /// </summary>
        private void ExamReportComplete(Database ctx, ORU_R01 msg)
        {
            // Only the first patient result and its first order are read, whatever else the
            // message carries.
            ORU_R01_ORDER_OBSERVATION order = msg.GetPATIENT_RESULT(0).GetORDER_OBSERVATION(0);
            string itemNo = order.ORC.PlacerOrderNumber.EntityIdentifier.Value;
            ExamApplyMtEntity apply = DataFactory.GetExamApplyByItemNo(ctx, itemNo);
            // The lookup fails before anything is written, so an unknown item leaves no report
            // row, even when an observation is flagged.
            if (apply == null)
                throw new Exception("未找到有效的检查申请:" + itemNo);

            // Read once, so the stored ReportTime is the same value on both the insert and the
            // update path.
            DateTime now = DataFactory.GetNow(ctx);
            // Only the first report found for the application is used; re-sending a result revises
            // that row rather than adding another.
            ExamReportEntity report = DataFactory.GetExamReportEntity(ctx, apply.ApplyNo).FirstOrDefault();
            string reportNo;
            DbCommand dbCommand;
            // The update changes only the findings, diagnosis and time, so ReportNo, ApplyNo and
            // ItemNo stay as first stored. For example, two messages for item I002 leave one row
            // holding the second findings.
            if (report != null)
            {
                reportNo = report.ReportNo;
                dbCommand = SqlDataAccess.GetSqlStringCommand(ctx, @"UPDATE HealthCare.dbo.ExamReport
                        SET ExamFinding=@ExamFinding, ExamDiagnosis=@ExamDiagnosis, ReportTime=@ReportTime
                        WHERE ReportNo=@ReportNo");
            }
            else
            {
                reportNo = DataFactory.GetSeq(ctx, "HealthCare.dbo.ExamReportNo");
                // A sequence result of "0" counts as no number, and the method stops before the
                // insert.
                if (reportNo == "0")
                    throw new Exception("未取得报告单号");
                dbCommand = SqlDataAccess.GetSqlStringCommand(ctx, @"INSERT INTO HealthCare.dbo.ExamReport
                        (ReportNo, ApplyNo, ItemNo, ExamFinding, ExamDiagnosis, ReportTime, IsDel1)
                        VALUES (@ReportNo, @ApplyNo, @ItemNo, @ExamFinding, @ExamDiagnosis, @ReportTime, 0)");
                // ApplyNo and ItemNo are bound only here, because the UPDATE text names neither.
                SqlDataAccess.AddInParameter(ctx, dbCommand, "ApplyNo", DbType.AnsiString, apply.ApplyNo);
                SqlDataAccess.AddInParameter(ctx, dbCommand, "ItemNo", DbType.AnsiString, itemNo);
            }
            // These four parameters are added after the branch, so whichever command was chosen
            // receives them.
            SqlDataAccess.AddInParameter(ctx, dbCommand, "ReportNo", DbType.AnsiString, reportNo);
            // Observation 0 is stored as the findings and observation 1 as the diagnosis; any
            // further observations are not stored.
            SqlDataAccess.AddInParameter(ctx, dbCommand, "ExamFinding", DbType.String, ObservationText(order, 0));
            SqlDataAccess.AddInParameter(ctx, dbCommand, "ExamDiagnosis", DbType.String, ObservationText(order, 1));
            SqlDataAccess.AddInParameter(ctx, dbCommand, "ReportTime", DbType.DateTime2, now);
            SqlDataAccess.ExecuteNonQuery(ctx, dbCommand);

            // OBX-8 "AA" is HL7 table 0078's very abnormal: a critical value.
            int[] criticals = Enumerable.Range(0, order.OBSERVATIONRepetitionsUsed)
                .Where(i => order.GetOBSERVATION(i).OBX.GetAbnormalFlags(0).Value == "AA").ToArray();
            // With no flagged observation, the method ends here, and the visit, item, doctor and
            // order lookups below are skipped.
            if (criticals.Length == 0) return;

            VisitRecordEntity visit = DataFactory.GetVisitRecordByApplyNo(ctx, apply.ApplyNo);
            MedItemEntity item = DataFactory.GetMedItemListByItemNo(ctx, itemNo).FirstOrDefault();
            EmployeeEntity doctor = DataFactory.GetZZYS(ctx, visit.VisitNo);
            MedOrderEntity medOrder = DataFactory.GetMedOrderByItemNo(ctx, itemNo);
            // Each flagged observation gives its own notice, described by that observation's
            // value. In the tests, a flag on the second OBX gives the description "气胸". A single
            // SendCriticalMsg call can publish to more than one receiver.
            foreach (int i in criticals)
            {
                // A missing item or doctor leaves TestId, ChineseName or RecObjectId null instead
                // of failing.
                Notice.Critical critical = new Notice.Critical
                {
                    LinkNo = reportNo,
                    VisitNo = visit.VisitNo,
                    ChartNo = visit.ChartNo,
                    PtName = visit.PtName,
                    Bed = visit.BedNo,
                    TestId = item == null ? null : item.ItemCode,
                    ChineseName = item == null ? null : item.ItemName,
                    CrtDescription = ObservationText(order, i),
                    RecObjectId = doctor == null ? null : doctor.EmpNo,
                    ReceiveType = NoticeReceiveType.Employee
                };
                // The visit's patient type and the item's order decide, through the site settings,
                // who besides the doctor receives the notice.
                SendCriticalMsg(critical, visit.PtType, medOrder, ctx);
            }
        }

        /// <summary>
        /// Reads repetition 0 of OBX-5 and turns it into text; null Data gives null.
        /// </summary>
        private static string ObservationText(ORU_R01_ORDER_OBSERVATION order, int index)
        {
            object data = order.GetOBSERVATION(index).OBX.GetObservationValue(0).Data;
            return data == null ? null : data.ToString();
        }
    }
}
