// Runs against the servers and sample rows of stubs/servers.sh; the tests share one database and
// run one after another.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using IL.Common;
using IxviTra.Adapter.BizComponent.ORU;
using IxviTra.Adapter.BizComponent.ORU.Notice;
using IxviTra.Adapter.ReceiveToSIModel;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Newtonsoft.Json.Linq;
using NHapi.Base.Parser;
using RabbitMQ.Client;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// xUnit makes a new instance for each test. Each test therefore resets the messaging setting and
/// binds a fresh queue to the siemr fanout exchange, and Notices sees only what that test
/// publishes.
/// </summary>
public class ComponentTests : IDisposable
{
    private readonly Database db = new DatabaseProviderFactory().Create("HealthCare");
    private readonly IConnection connection = new ConnectionFactory { HostName = "localhost" }.CreateConnection();
    private readonly IModel channel;
    private readonly string queue;

    public ComponentTests()
    {
        // Reset here because FailedBroadcastReturnsEmptyAndLogsCriticals stores a value without
        // port or credentials; a later test would otherwise inherit it.
        SetParam("公用_院内消息连接配置", "localhost|5672|guest|guest");
        channel = connection.CreateModel();
        channel.ExchangeDeclare("siemr", "fanout");
        // With no arguments, the server names the queue and makes it exclusive and auto-delete, so
        // it goes away when Dispose closes the connection.
        queue = channel.QueueDeclare().QueueName;
        channel.QueueBind(queue, "siemr", "");
    }

    public void Dispose() => connection.Dispose();

    /// <summary>
    /// Builds one PID, one ORC/OBR pair and two OBX segments, separated by CR. The first OBX
    /// carries the given findings; the second carries "气胸" with the flag in OBX-8. A flag of "AA"
    /// therefore makes the second observation the critical one.
    /// </summary>
    private static void Process(string item, string control, string status, string findings, string flag = "") =>
        new BizComponent_ORU().DoProcess(new PipeParser().Parse(
            "MSH|^~\\&|RIS|RAD|HIS|HOSP|20261213||ORU^R01|1|P|2.4\rPID|||C001\r" +
            $"ORC|{control}|{item}|||{status}\rOBR|1|{item}\r" +
            $"OBX|1|TX|F||{findings}||||||F\rOBX|2|TX|I||气胸|||{flag}|||F\r"));

    private object Scalar(string sql) => SqlDataAccess.ExecuteScalar(db, CommandType.Text, sql);

    private void SetParam(string id, string value)
    {
        var command = SqlDataAccess.GetSqlStringCommand(db, "UPDATE dbo.SiteParamCtrl SET ParamValue=@Value WHERE ParamID=@ID");
        SqlDataAccess.AddInParameter(db, command, "Value", DbType.String, value);
        SqlDataAccess.AddInParameter(db, command, "ID", DbType.String, id);
        SqlDataAccess.ExecuteNonQuery(db, command);
    }

    private List<JObject> Notices()
    {
        var notices = new List<JObject>();
        // With auto-acknowledge on, BasicGet returns null once the queue is empty, so the loop
        // drains and acknowledges every waiting notice.
        for (BasicGetResult r; (r = channel.BasicGet(queue, true)) != null;)
            notices.Add(JObject.Parse(Encoding.UTF8.GetString(r.Body.ToArray())));
        return notices;
    }

    /// <summary>
    /// Renders receivers in publish order as enum name and id, for example "Employee:D001
    /// Depart:W01".
    /// </summary>
    private static string Receivers(IEnumerable<JObject> notices) =>
        string.Join(" ", notices.Select(n => (NoticeReceiveType)(int)n["ReceiveType"] + ":" + n["RecObjectId"]));

    [Fact]
    public void CompletedReportIsStoredThenRevisedInPlace()
    {
        Process("I002", "UX", "CM", "初次所见");
        Process("I002", "UX", "CM", "修订所见");
        Assert.Equal(1L, Scalar("SELECT count(*) FROM dbo.ExamReport WHERE ApplyNo='A002'"));
        Assert.Equal("修订所见", Scalar("SELECT ExamFinding FROM dbo.ExamReport WHERE ApplyNo='A002'"));
        // No flag was set, so the report is stored without any notice.
        Assert.Empty(Notices());
    }

    [Fact]
    public void OtherOrderControlsAndCancelledApplicationsThrow()
    {
        // Order control NW and order status IP are both expected to fail with
        // ArgumentNullException; only the NW message is checked.
        Assert.Contains("不支持的业务类型", Assert.Throws<ArgumentNullException>(() => Process("I002", "NW", "CM", "x")).Message);
        Assert.Throws<ArgumentNullException>(() => Process("I002", "UX", "IP", "x"));
        // The failure must name the item, as ExamReportComplete's not-found exception does, and
        // leave no row even though the result is flagged.
        Assert.Contains("I003", Assert.Throws<Exception>(() => Process("I003", "UX", "CM", "x", "AA")).Message);
        Assert.Equal(0L, Scalar("SELECT count(*) FROM dbo.ExamReport WHERE ItemNo='I003'"));
    }

    [Fact]
    public void CriticalReportOfInpatientGoesToDoctorThenWard()
    {
        SetParam("公用_住院危急值推送方式", "3");
        Process("I001", "UX", "CM", "所见", "AA");
        List<JObject> notices = Notices();
        // Both the order and the content are checked: with setting 3 for an inpatient, the
        // doctor's notice comes first and the ward's second.
        Assert.Equal("Employee:D001 Depart:W01", Receivers(notices));
        JObject notice = notices[0];
        // LinkNo must match the ReportNo just stored, which ties the notice to that report.
        Assert.Equal(Scalar("SELECT ReportNo FROM dbo.ExamReport WHERE ApplyNo='A001'"), (string)notice["LinkNo"]);
        Assert.Equal(new[] { "Critical", "V001", "C001", "张三", "12", "CT01", "胸部CT平扫", "气胸" },
            new[] { "NoticeType", "VisitNo", "ChartNo", "PtName", "Bed", "TestId", "ChineseName", "CrtDescription" }
                .Select(name => (string)notice[name]));
    }

    [Theory]
    [InlineData("I", "1", "DIV09", "Employee:CALLER")]
    [InlineData("I", "2", "DIV09", "Depart:W01")]
    [InlineData("O", "1", "DIV09", "Employee:CALLER")]
    [InlineData("O", "2", "DIV09", "Employee:D002")]
    [InlineData("O", "3", "DIV09", "Employee:D002 Division:DIV09")]
    [InlineData("O", "3", "", "Employee:D002")]
    public void CriticalReceiversFollowSettings(string ptType, string sendType, string generalDivision, string expected)
    {
        // By the expected values, setting 1 keeps the receiver already on the notice (CALLER).
        // Setting 2 sends to the ward for an inpatient and to the visit doctor for an outpatient.
        // For an outpatient, setting 3 adds the general division only when one is set, so an empty
        // division leaves just "Employee:D002".
        SetParam(ptType == "I" ? "公用_住院危急值推送方式" : "公用_门急诊危急值推送方式", sendType);
        // The general division is set on every row, including inpatient ones, where the expected
        // receivers show it unused.
        SetParam("公用_门急诊危急值推送的通用科室", generalDivision);
        var order = ptType == "I"
            ? new MedOrderEntity { VisitNo = "V001", PtDepartNo = "DIV01", VsDrNo = "D001" }
            : new MedOrderEntity { VisitNo = "V002", PtDepartNo = "DIV02", VsDrNo = "D002" };
        var critical = new Critical { RecObjectId = "CALLER", ReceiveType = NoticeReceiveType.Employee };
        new BizComponent_ORU().SendCriticalMsg(critical, ptType, order, db);
        Assert.Equal(expected, Receivers(Notices()));
    }

    [Fact]
    public void BroadcastPublishesJsonAndReturnsNoticeId()
    {
        var critical = new Critical { PtName = "张三" };
        // On success, Broadcast returns the notice's own NoticeId.
        Assert.Equal(critical.NoticeId, NoticeUtils.Broadcast(critical, db));
        JObject notice = Assert.Single(Notices());
        Assert.Equal(critical.NoticeId, (string)notice["NoticeId"]);
        Assert.Equal("张三", (string)notice["PtName"]);
    }

    [Fact]
    public void FailedBroadcastReturnsEmptyAndLogsCriticals()
    {
        // Without port and credentials, publishing fails; every Broadcast call below is expected
        // to return "".
        SetParam("公用_院内消息连接配置", "localhost");
        string id = Guid.NewGuid().ToString("N");
        // Only the two Critical notices sent with a database are expected to be logged, which
        // gives a count of 2. The one with a null database and the plain NoticeModelBase leave no
        // row. The unique id keeps log rows from earlier runs out of the count.
        Assert.Equal("", NoticeUtils.Broadcast(new Critical { VisitNo = id + "a" }, db));
        Assert.Equal("", NoticeUtils.Broadcast(new Critical { VisitNo = id + "b" }, null));
        Assert.Equal("", NoticeUtils.Broadcast(new NoticeModelBase { RecObjectId = id + "c" }, db));
        Assert.Equal(2L, Scalar($"SELECT count(*) FROM dbo.Log_SystemLog WHERE LogType='危急值推送失败' AND DetailContent LIKE '%{id}%'"));
        Assert.Empty(Notices());
    }
}
