/*
 * Publishes notices to RabbitMQ and logs failed critical-value sends in the database. Broadcast
 * reads connection settings from a site parameter, opens a new connection and channel on each
 * call, declares a fanout exchange and publishes the notice as JSON. Any exception is caught and
 * handed to AddSystemLog, which writes a row only for Critical notices and swallows its own
 * errors. Callers get the notice id on success and an empty string on failure.
 */
using System;
using System.Text;
using Microsoft.Practices.EnterpriseLibrary.Data;
using IxviTra.Adapter.ReceiveToSIModel;
using IL.Common;
using System.Data;
using System.Data.Common;
using RabbitMQ.Client;


namespace IxviTra.Adapter.BizComponent.ORU
{
    /// <summary>
    /// 发送方式代码
    /// </summary>
    public enum NoticeReceiveType
    {
        All,//所有接收方
        Division,//科室
        Depart,//病区
        MedGroup,//医疗组
        Role,//角色
        Employee,//具体人员
        DivisionAndDepart//科室病区
    }


    public class NoticeUtils
    {


        /// <summary>
        /// 进行通知广播
        /// </summary>
        /// <returns>返回消息ID</returns>
        public static string Broadcast<T>(T noticeModel, Database ctx) where T : Notice.NoticeModelBase
        {
            try
            {
                // A fanout exchange ignores the routing key, so every queue bound to it receives a
                // copy.
                string exchangeName = "siemr";

                // The parameter is split on '|' as host, port, user and password, so "h|5672|u|p"
                // gives port 5672. Fewer than four parts or a non-numeric port throws here and
                // ends in the catch.
                string[] configArr = DataFactory.GetSiteParamCtrl(ctx, "公用_院内消息连接配置").Split('|');
                string hostName = configArr[0];
                int port = Convert.ToInt32(configArr[1]);
                string username = configArr[2];
                string password = configArr[3];

                ConnectionFactory factory = new ConnectionFactory()
                {                   
                    HostName = hostName,
                    Port = port,
                    UserName = username,
                    Password=password
                };

                // The connection and channel are created and disposed on every call; nothing is
                // reused between broadcasts.
                using (IConnection connection = factory.CreateConnection())
                {
                    using (IModel model = connection.CreateModel())
                    {
                        // Redeclaring an existing fanout exchange with the same settings succeeds,
                        // but an existing exchange of a different type makes this call throw.
                        model.ExchangeDeclare(exchangeName, "fanout");

                        // SysTime is stamped at this point, so it records the publish attempt
                        // rather than the time the notice was built.
                        noticeModel.SetDefaultValues();
                        //json序列化
                        string jsonStr = Newtonsoft.Json.JsonConvert.SerializeObject(noticeModel);
                        byte[] body = Encoding.UTF8.GetBytes(jsonStr);
                        // The message is published with an empty routing key and no basic
                        // properties.
                        model.BasicPublish(exchangeName, "", null, body);
                    }
                }

                return noticeModel.NoticeId;
            }
            catch (Exception ex)
            {
                // Only the exception message is kept, and the caller receives an empty id in place
                // of the notice id.
                AddSystemLog(noticeModel, ex.Message, ctx);
                return string.Empty;
            }
        }

        public static void AddSystemLog(Notice.NoticeModelBase model, string exceptionMsg, Database ctx)
        {
            // The whole body sits under a catch-all, so a failure while logging never reaches
            // Broadcast's caller.
            try
            {
                // Notices that are not Critical are not logged.
                if (!(model is Notice.Critical))
                    return;

                string strSql = @"INSERT INTO dbo.Log_SystemLog
                                ( 
                                    DetailContent ,
                                    LogType ,
                                    UpdateTime
                                )
                        VALUES  ( 
                                    @DetailContent ,
                                    '危急值推送失败' ,
                                    GETDATE()
                                )";
                // With no database supplied, a "HealthCare" database is created from
                // configuration.
                if (ctx == null)
                {
                    DatabaseProviderFactory factory = new DatabaseProviderFactory();
                    ctx = factory.Create("HealthCare");
                }

                Notice.Critical modelCritical = model as Notice.Critical;
                DbCommand dbCommand = SqlDataAccess.GetSqlStringCommand(ctx, strSql);

                // The placeholders are out of order: PtName ({3}) comes first, followed by
                // VisitNo, RecObjectId, ChineseName and the exception text. RecObjectId holds
                // whichever receiver the failed send had set.
                string content = string.Format("姓名::{3} 就诊ID:{0} 科室:{1} 项目:{2}\r\n异常信息:{4}",
                    modelCritical.VisitNo, modelCritical.RecObjectId, modelCritical.ChineseName, modelCritical.PtName, exceptionMsg);

                SqlDataAccess.AddInParameter(ctx, dbCommand, "DetailContent", DbType.AnsiString, content);
                SqlDataAccess.ExecuteNonQuery(ctx, dbCommand);
            }
            catch
            {

            }
        }

    }
}
