/*
 * Static data-access helpers for the ORU adapter. Each helper queries the HealthCare tables
 * through the given Enterprise Library Database and maps rows into entities with SqlDataAccess.
 * Lookups by item, visit or apply number build SQL text and pass their values through SqlText,
 * while the site-parameter and patient-location lookups bind parameters. Single-row lookups return
 * the first mapped row, or null when nothing matches; list lookups return a list that may be
 * empty. MedicalGroup is the small result shape for the medical group query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Data;
using IL.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using IxviTra.Adapter.ReceiveToSIModel;
using System.Data.Common;

namespace IxviTra.Adapter.BizComponent.ORU
{
    internal class DataFactory
    {
        /// <summary>
        /// Returns the database server's current time and falls back to the local DateTime.Now when
        /// the scalar comes back null.
        /// </summary>
        internal static DateTime GetNow(Database ctx)
        {
          
            object dbTime = SqlDataAccess.ExecuteScalar(ctx, CommandType.Text, "select GETDATE()");
            if (dbTime != null)
                return Convert.ToDateTime(dbTime.ToString());
            else
                return DateTime.Now;
        }
        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL literal, e.g. a'b becomes
        /// a''b. Null stays null, and string.Format then renders it as empty.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
        public static string GetSeq(Database ctx, string seqName)
        {
            // The name is placed unquoted into the SQL text, so only word characters, dots and
            // square brackets are accepted. For example, dbo.[SeqA] passes, while a;b throws
            // ArgumentException.
            if (seqName == null || !Regex.IsMatch(seqName, @"^[\w\.\[\]]+$"))
                throw new ArgumentException("Invalid sequence name", "seqName");
            string s = string.Format("SELECT NEXT VALUE FOR {0}", seqName);
            DbCommand cmd = SqlDataAccess.GetSqlStringCommand(ctx, s);
            object o = ctx.ExecuteScalar(cmd);
            if (o != null)
                return o.ToString();
            // A null scalar yields the string "0" rather than null.
            return "0";
        }
        public static MedOrderEntity GetMedOrderByItemNo(Database ctx, string itemNo)
        {
            // Joins the item to its order through OrderNo and returns the first matching order
            // row, or null when there is none.
            string strSql = "SELECT  b.* FROM HealthCare.dbo.MedItem a,HealthCare.dbo.MedOrder b  WHERE a.OrderNo=b.OrderNo AND ItemNo='{0}'";
            strSql = string.Format(strSql, SqlText(itemNo));
            return SqlDataAccess.ExecuteSqlStringAccessor<MedOrderEntity>(ctx, strSql).FirstOrDefault();
        }
        public static MedicalGroup GetMedicalGroupByVisitNo(Database ctx, string visitNo)
        {
            // The LEFT JOIN keeps the inpatient row when its group number has no MedicalGroupSet
            // entry, and MedicalGroupName is then null. A visit with no inpatient row returns
            // null.
            string strSql = @"SELECT  i.MedicalGroupNo ,
                                s.MedicalGroupName
                              FROM    HealthCare.dbo.InPatient i
                     LEFT JOIN HealthCare.dbo.MedicalGroupSet s ON i.MedicalGroupNo = s.MedicalGroupNo WHERE VisitNo='{0}'";
            strSql = string.Format(strSql, SqlText(visitNo));
            return SqlDataAccess.ExecuteSqlStringAccessor<MedicalGroup>(ctx, strSql).FirstOrDefault();
        }
        public static IList<MedItemEntity> GetMedItemListByItemNo(Database ctx, string itemNo)
        {
            // Items whose application has ExamStatus 9 are excluded, so an item that only belongs
            // to such applications yields an empty list.
            string strSql = string.Format(@"
                        SELECT i.* FROM HealthCare.dbo.MedItem i
                        JOIN HealthCare.dbo.ExamApplyDt d ON d.ItemNo=i.ItemNo AND d.ItemCode=i.ItemCode
                        JOIN HealthCare.dbo.ExamApplyMt m ON m.ApplyNo=d.ApplyNo 
                        WHERE i.ItemNo='{0}'  and m.ExamStatus NOT IN ('9')  ", SqlText(itemNo));
            return SqlDataAccess.ExecuteSqlStringAccessor<MedItemEntity>(ctx, strSql).ToList();
        }

        public static ExamApplyMtEntity GetExamApplyByItemNo(Database ctx, string itemNo)
        {
            // ExamStatus 9 is filtered inside the inner-join condition, which works the same as a
            // WHERE filter here. With no ORDER BY, FirstOrDefault takes whichever matching
            // application the database returns first.
            string strSql = string.Format(@"
                        SELECT  m.*
                        FROM    HealthCare.dbo.MedItem i
                                JOIN HealthCare.dbo.ExamApplyDt d ON d.ItemNo = i.ItemNo
                                                                    AND d.ItemCode = i.ItemCode
                                JOIN HealthCare.dbo.ExamApplyMt m ON m.ApplyNo = d.ApplyNo And m.ExamStatus <> 9
		                        AND i.ItemNo='{0}' and m.ExamStatus NOT IN ('9') ", SqlText(itemNo));
            return SqlDataAccess.ExecuteSqlStringAccessor<ExamApplyMtEntity>(ctx, strSql).FirstOrDefault();
        }
        public static EmployeeEntity GetZZYS(Database ctx, string visitNo)
        {
            // The inner alias e shadows the outer Employee alias, so the CASE prefers the
            // Emergency DrNo, then the inpatient DrNo1, then the outpatient DrNo. If all three are
            // null the subquery yields NULL, no employee matches, and the result is null.
            string strSql = string.Format(@"  SELECT  e.*
                                        FROM    HealthCare.dbo.Employee e
                                        WHERE   e.EmpNo IN (
                                                SELECT  CASE WHEN e.DrNo IS NOT NULL THEN e.DrNo
                                                                WHEN i.DrNo1 IS NOT NULL THEN i.DrNo1
                                                                ELSE o.DrNo
                                                        END AS DrNo
                                                FROM    HealthCare.dbo.VisitRecord v
                                                        LEFT JOIN HealthCare.dbo.OutPatient o ON v.VisitNo = o.VisitNo
                                                        LEFT JOIN HealthCare.dbo.InPatient i ON v.VisitNo = i.VisitNo
                                                        LEFT JOIN HealthCare.dbo.[Emergency] e ON v.VisitNo = e.VisitNo
                                                WHERE   v.VisitNo = '{0}' )", SqlText(visitNo));
            return SqlDataAccess.ExecuteSqlStringAccessor<EmployeeEntity>(ctx, strSql).FirstOrDefault();
        }
        public static IList<ExamReportEntity> GetExamReportEntity(Database ctx, string applyNo)
        {
            // Only reports with IsDel1 = 0 are returned, in whatever order the database gives.
            string strSql = string.Format("SELECT * FROM HealthCare.dbo.ExamReport WHERE  IsDel1=0 AND ApplyNo='{0}'", SqlText(applyNo));
            return SqlDataAccess.ExecuteSqlStringAccessor<ExamReportEntity>(ctx, strSql).ToList();
        }
        public static VisitRecordEntity GetVisitRecordByApplyNo(Database ctx, string applyNo)
        {
            // Finds the visit through the application's VisitNo and returns null when the apply
            // number matches no application.
            string strSql = string.Format(@"SELECT  v.*
                                    FROM    HealthCare.dbo.VisitRecord v
                                            JOIN HealthCare.dbo.ExamApplyMt m ON m.VisitNo = v.VisitNo
                                    WHERE   m.ApplyNo = '{0}'", SqlText(applyNo));
            return SqlDataAccess.ExecuteSqlStringAccessor<VisitRecordEntity>(ctx, strSql).FirstOrDefault();
        }
        public static string GetSiteParamCtrl(Database ctx, string paramId)
        {
            // The id is bound as a parameter. Both the id and the returned value are passed
            // through Obj2StrTrim, which is what SendCriticalMsg compares against "1", "2" or "3".
            string strSql = "SELECT ParamValue FROM HealthCare.dbo.SiteParamCtrl WHERE ParamID = @ParamID";
            DbCommand dbCommand = SqlDataAccess.GetSqlStringCommand(ctx, strSql);
            SqlDataAccess.AddInParameter(ctx, dbCommand, "ParamID", DbType.AnsiString, StrHelepr.Obj2StrTrim(paramId));
            var obj = SqlDataAccess.ExecuteScalar(ctx, dbCommand);
            return StrHelepr.Obj2StrTrim(obj);
        }
        public static string GetPtDivNo(Database ctx,string VisitNo)
        {
            // Delegates to the database function GetPtDivNo; a null VisitNo is sent as an empty
            // string.
            string strSql = " SELECT HealthCare.dbo.GetPtDivNo(@VisitNo)";
            DbCommand dbCommand = SqlDataAccess.GetSqlStringCommand(ctx, strSql);            
            SqlDataAccess.AddInParameter(ctx, dbCommand, "VisitNo", DbType.AnsiString, VisitNo ?? string.Empty);
            var obj = SqlDataAccess.ExecuteScalar(ctx, dbCommand);
            return StrHelepr.Obj2StrTrim(obj);
        }
        public static string GetPtDepartNo(Database ctx,string VisitNo)
        {
            // TOP 1 returns a single department even when several inpatient rows share the visit.
            // Because the table has no HealthCare prefix, it resolves in whichever database ctx is
            // connected to.
            string strSql = " SELECT TOP 1 DepartNo FROM dbo.InPatient WHERE VisitNo=@VisitNo";
            DbCommand dbCommand = SqlDataAccess.GetSqlStringCommand(ctx, strSql);
            SqlDataAccess.AddInParameter(ctx, dbCommand, "VisitNo", DbType.AnsiString, VisitNo ?? string.Empty);
            var obj = SqlDataAccess.ExecuteScalar(ctx, dbCommand);
            return StrHelepr.Obj2StrTrim(obj);
        }
    }
    /// <summary>
    /// Holds the two columns selected by GetMedicalGroupByVisitNo; the property names match those
    /// column names for the row mapping.
    /// </summary>
    class MedicalGroup
    {
        public string MedicalGroupNo
        {
            get; set;
        }
        public string MedicalGroupName
        {
            get; set;
        }
    }
}
