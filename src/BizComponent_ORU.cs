/*
 * Handles an incoming HL7 v2.4 ORU^R01 result message and routes critical-value notices. DoProcess
 * looks at the ORC segment of the first order and passes only the UX/CM combination on to
 * ExamReportComplete. SendCriticalMsg chooses recipients for a Critical notice from site
 * parameters and broadcasts it through NoticeUtils, sometimes several times with different
 * receiver settings on the same object.
 */
using IxviTra.Adapter.BizComponent.Base;
using IL.Common;
using IxviTra.Adapter.ReceiveToSIModel;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Data;
using NHapi.Base.Model;
using NHapi.Model.V24.Message;
using NHapi.Model.V24.Group;
using NHapi.Model.V24.Segment;
using NHapi.Model.V24.Datatype;
using System;
namespace IxviTra.Adapter.BizComponent.ORU
{
    public partial class BizComponent_ORU : BaseBizComponent, IBizComponent
    {
        public override string DoProcess(IMessage m)
        {
            ORU_R01 msg = m as ORU_R01;
            // Only the first patient result and its first order observation are examined; any
            // later repetitions in the message are ignored.
            ORC orc = msg.GetPATIENT_RESULT(0).GetORDER_OBSERVATION(0).ORC;
            // Both values must match exactly; for example, UX with status IP falls to the else
            // branch.
            if (orc.OrderControl.Value == "UX" && orc.OrderStatus.Value == "CM")
            {
                ExamReportComplete(ctx, msg);
            }
            else
            {
                // Every other OrderControl/OrderStatus combination is rejected by throwing, so the
                // caller sees it as an exception.
                throw new ArgumentNullException("不支持的业务类型");
            }
            // On the handled path the method always returns an empty string.
            return string.Empty;
        }
        public void SendCriticalMsg(Notice.Critical critical, string ptType, MedOrderEntity medOrder, Database ctx)
        {
            // Only "I" selects the inpatient parameter; any other ptType, including null, uses the
            // outpatient/emergency parameter.
            if (ptType == "I")
            {
                string sendType = DataFactory.GetSiteParamCtrl(ctx, "公用_住院危急值推送方式");
                // With value 1, one broadcast goes out with the receiver fields that critical
                // already carries. With 3, that broadcast is followed by a second one to the
                // department. Any other value sends only to the department.
                if (sendType == "1")
                { NoticeUtils.Broadcast(critical, ctx); }
                else
                {
                    if (sendType == "3") NoticeUtils.Broadcast(critical, ctx);

                    // The department looked up from the visit is written back onto medOrder, so
                    // the caller's entity is changed as well.
                    medOrder.PtDepartNo = DataFactory.GetPtDepartNo(ctx, medOrder.VisitNo);
                    critical.RecObjectId = medOrder.PtDepartNo;
                    critical.ReceiveType = NoticeReceiveType.Depart;
                    NoticeUtils.Broadcast(critical, ctx);
                }
            }
            else
            {
                string sendType = DataFactory.GetSiteParamCtrl(ctx, "公用_门急诊危急值推送方式");
                // With value 1, one broadcast goes out unchanged. Otherwise the first send goes to
                // the visiting doctor, and value 2 stops after that send.
                if (sendType == "1")
                {
                    NoticeUtils.Broadcast(critical, ctx);

                }
                else
                {
                    critical.RecObjectId = medOrder.VsDrNo;
                    critical.ReceiveType = NoticeReceiveType.Employee;
                    NoticeUtils.Broadcast(critical, ctx);

                    if (sendType == "2") return;

                    // Any remaining value also sends to a division number taken from another site
                    // parameter. The receiver fields stay overwritten on critical, and an empty
                    // parameter skips this third send.
                    string deptNo = DataFactory.GetSiteParamCtrl(ctx, "公用_门急诊危急值推送的通用科室");
                    if (string.IsNullOrEmpty(deptNo)) return;
                    critical.RecObjectId = deptNo;
                    critical.ReceiveType = NoticeReceiveType.Division;
                    NoticeUtils.Broadcast(critical, ctx);
                }
            }
        }
    }
}
