/*
 * Copies the Access database's tables into the SQL Server Compact database on a BackgroundWorker
 * and reports progress per table to IDataMoveView. View_Load sets the progress bar maximum to the
 * Access table count and asks the view to start the move. DoWork copies rows table by table,
 * ProgressChanged turns each report into a message, and RunWorkerCompleted closes the form. The
 * view must pass the BackgroundWorker itself as the worker argument, because DoWork reads it from
 * e.Argument.
 */
using System;
using System.Collections.Generic;
using NetShopClientIView;
using DataUtil;
using System.ComponentModel;
using CommonUtil;
using OperateUtil;
using NetShopEngine;

namespace NetShopClientPresenter
{
    public class DataMovePresenter
    {
        IDataMoveView view;

        public DataMovePresenter(IDataMoveView view)
        {
            this.view = view;
        }

        public void View_Load(object sender, EventArgs e)
        {
            IDbHelper dbHelper = DbHelperFactory.GetDbHelper(DbTypeEnum.Access, AppConfig.Access_Conn);
            // The maximum is the table count, not 100, because DoWork reports the 1-based table
            // index as the progress value.
            view.ProgressBarMaximum = dbHelper.GetDBTables().Count;
            view.DoMoveData();
        }

        public void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // UserState carries "{table count}  记录数:{rows}", so for the third of 12 tables with 40
            // rows the message reads 正在迁移数据表:3/12  记录数:40.
            view.ProgressPersenter = e.ProgressPercentage;
            view.ProgressMsg = string.Format("正在迁移数据表:{0}/{1}", e.ProgressPercentage, e.UserState);
        }

        public void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            // Used only for ReportProgress; it is null if the argument is anything other than a
            // BackgroundWorker.
            BackgroundWorker backgroundWorker1 = e.Argument as BackgroundWorker;
            IDbHelper oleDbHelper = DbHelperFactory.GetDbHelper(DbTypeEnum.Access, CommonUtil.AppConfig.Access_Conn);
            IList<string> tables = oleDbHelper.GetDBTables();
            IList<Entity> list = null;
            Entity oleEntitItem = null;
            Field field = null;
            IList<Field> fieldsList = null;
            Entity sqlEntity = null;
            IDbHelper sqlServerCeDbHelper = DbHelperFactory.GetDbHelper(DbTypeEnum.SqlServerCe, CommonUtil.AppConfig.SqlServerCe_Conn);
            // Clears sys_dataUpdateInfo in the target once, before any table is copied and outside
            // the per-table transactions.
            sqlServerCeDbHelper.ExecuteNonQuery("delete from sys_dataUpdateInfo");

            for (int i = 0; i < tables.Count; i++)
            {
                string tableName = tables[i];
                // Tables the target lacks, and sys_errinfo in any letter case, are skipped but
                // still reported, so the bar advances.
                if (!sqlServerCeDbHelper.IfExistTable(tableName) || tableName.ToLower() == "sys_errinfo")
                {
                    backgroundWorker1.ReportProgress(i + 1, string.Format("{0}  记录数:{1}", tables.Count, 0));
                    continue;
                }

                list = new Entity(tableName, oleDbHelper).GetAll();

                if (list.Count == 0)
                {
                    backgroundWorker1.ReportProgress(i + 1, string.Format("{0}  记录数:{1}", tables.Count, 0));
                    continue;
                }
                backgroundWorker1.ReportProgress(i + 1, string.Format("{0}  记录数:{1}", tables.Count, list.Count));

                // Columns come from the target schema, so source-only columns are dropped and
                // target columns absent from the source row are left unset.
                fieldsList = sqlServerCeDbHelper.GetFields(tableName);

                // One auto-increment column in the target is enough to switch on explicit identity
                // inserts, so the source key values are kept.
                bool ifIDENTITY = false;
                foreach (Field f in fieldsList)
                {
                    if (f.AutoIncrease)
                    {
                        ifIDENTITY = true;
                        break;
                    }
                }
                // Each table gets its own transaction; an error rolls back only this table, is
                // rethrown and ends the work, so earlier tables stay committed and the error
                // reaches RunWorkerCompleted as e.Error.
                try
                {
                    sqlServerCeDbHelper.BeginTransaction();
                    if (ifIDENTITY)
                    {
                        sqlServerCeDbHelper.ExecuteNonQuery(string.Format("SET IDENTITY_INSERT {0} on", tableName));
                    }


                    // If the target has a sszgUserName column, every copied row gets the logged-in
                    // user's name in it, replacing any source value.
                    bool ifInserSysUser = false;
                    if (sqlServerCeDbHelper.GetField(tableName, "sszgUserName") != null)
                    {
                        ifInserSysUser = true;
                    }
                    for (int j = 0; j < list.Count; j++)
                    {
                        oleEntitItem = list[j];
                        string fieldName = null;
                        sqlEntity = new Entity(tableName, sqlServerCeDbHelper);
                        sqlEntity.AllowAutoIncrease = false;
                        for (int k = 0; k < fieldsList.Count; k++)
                        {
                            fieldName = fieldsList[k].FieldName;
                            field = oleEntitItem.GetField(fieldName);
                            if (field != null)
                            {
                                sqlEntity[fieldName] = field.FieldValue;
                            }
                        }

                        if (ifInserSysUser)
                        {
                            sqlEntity["sszgUserName"] = LoginOnLine.CurLoginUser.UserName;
                        }

                       
                        sqlEntity.InsertOrUpdateByKey();
                        
                    }

                    if (ifIDENTITY)
                    {
                        sqlServerCeDbHelper.ExecuteNonQuery(string.Format("SET IDENTITY_INSERT {0} off", tableName));
                        // Reseeds the column named id after explicit inserts: a max id of 57 gives
                        // IDENTITY (58,1), and DBNull counts as 0, giving a seed of 1.
                        object obj = sqlServerCeDbHelper.ExecuteScalar(string.Format("select Max(id) from {0}", tableName));
                        int maxid = obj == DBNull.Value ? 0 : (int)obj;
                        sqlServerCeDbHelper.ExecuteNonQuery(string.Format("ALTER TABLE [{0}] ALTER COLUMN id  IDENTITY ({1},1)", tableName, (maxid + 1).ToString()));     
                      
                    }

                    sqlServerCeDbHelper.Commit();
                }
                catch (Exception ex)
                {
                    sqlServerCeDbHelper.Rollback();
                    throw ex;
                }
            }
        }

        public void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The Access file at AccessDataSource is deleted only on success; on failure it is
            // kept and the error is logged.
            if (e.Error != null)
            {
                ExceptionLog.WriteLog(e.Error, "迁移数据库失败");
                view.CloseForm("迁移数据库失败");
            }
            else
            {
                System.IO.File.Delete(AppConfig.AccessDataSource);

                view.CloseForm("数据迁移已完成");
            }

            view.ProgressPersenter = 0;
        }
    }
}
