-- Stand-in for the hospital's HealthCare database on SQL Server: the tables, columns, sequence and
-- function that the component's SQL touches, in PostgreSQL, with a few sample rows.
CREATE SCHEMA dbo;
ALTER DATABASE healthcare SET search_path = dbo, public;
SET search_path = dbo;
CREATE FUNCTION getdate() RETURNS timestamp LANGUAGE sql AS 'SELECT localtimestamp';
CREATE SEQUENCE ExamReportNo;
CREATE TABLE SiteParamCtrl (ParamID varchar PRIMARY KEY, ParamValue varchar);
CREATE TABLE Log_SystemLog (LogID serial PRIMARY KEY, DetailContent text, LogType varchar, UpdateTime timestamp);
CREATE TABLE VisitRecord (VisitNo varchar PRIMARY KEY, ChartNo varchar, PtName varchar, PtType varchar, BedNo varchar);
CREATE TABLE InPatient (VisitNo varchar PRIMARY KEY, DrNo1 varchar, DepartNo varchar);
CREATE TABLE OutPatient (VisitNo varchar PRIMARY KEY, DrNo varchar);
CREATE TABLE Emergency (VisitNo varchar PRIMARY KEY, DrNo varchar);
CREATE TABLE Employee (EmpNo varchar PRIMARY KEY, EmpName varchar);
CREATE TABLE MedOrder (OrderNo varchar PRIMARY KEY, VisitNo varchar, PtDepartNo varchar, VsDrNo varchar);
CREATE TABLE MedItem (ItemNo varchar PRIMARY KEY, OrderNo varchar, ItemCode varchar, ItemName varchar);
CREATE TABLE ExamApplyMt (ApplyNo varchar PRIMARY KEY, VisitNo varchar, ExamStatus int);
CREATE TABLE ExamApplyDt (ApplyNo varchar, ItemNo varchar, ItemCode varchar);
CREATE TABLE ExamReport (ReportNo varchar PRIMARY KEY, ApplyNo varchar, ItemNo varchar,
  ExamFinding text, ExamDiagnosis text, ReportTime timestamp, IsDel1 int);

INSERT INTO SiteParamCtrl VALUES ('公用_住院危急值推送方式', '3'), ('公用_门急诊危急值推送方式', '3'),
  ('公用_门急诊危急值推送的通用科室', 'DIV09'), ('公用_院内消息连接配置', 'localhost|5672|guest|guest');
INSERT INTO Employee VALUES ('D001', '王医生'), ('D002', '赵医生');
-- V001: inpatient in ward W01 of division DIV01; V002: outpatient of division DIV02.
INSERT INTO VisitRecord VALUES ('V001', 'C001', '张三', 'I', '12'), ('V002', 'C002', '李四', 'O', NULL);
INSERT INTO InPatient VALUES ('V001', 'D001', 'W01');
INSERT INTO OutPatient VALUES ('V002', 'D002');
INSERT INTO MedOrder VALUES ('O001', 'V001', 'DIV01', 'D001'), ('O002', 'V002', 'DIV02', 'D002');
-- I003's application is cancelled (status 9).
INSERT INTO MedItem VALUES ('I001', 'O001', 'CT01', '胸部CT平扫'), ('I002', 'O002', 'US01', '腹部B超'),
  ('I003', 'O002', 'XR01', '胸部X线');
INSERT INTO ExamApplyMt VALUES ('A001', 'V001', 1), ('A002', 'V002', 1), ('A003', 'V002', 9);
INSERT INTO ExamApplyDt VALUES ('A001', 'I001', 'CT01'), ('A002', 'I002', 'US01'), ('A003', 'I003', 'XR01');
