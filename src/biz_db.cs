/*
 * Records scanned pages in the local tb_file_info table through SqlSugar and answers the queries
 * that the scan and upload flow needs. Each method opens its own client from SqlSugarHelper inside
 * a using block, so no connection or transaction is shared between calls. Rows are grouped by
 * batch number and subject code. A front page and its back share one fi_SN, and fi_side tells them
 * apart. An fi_upload_flag of 1 marks a finished upload, and any other value counts as not
 * uploaded.
 */
using QUANONEX.Scanner.Database;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QUANONEX.Scanner.Biz
{
    public class biz_db : biz_db_base
    {
        /// <summary>
        /// 添加记录
        /// </summary>
        /// <param name="file"></param>
        public tb_file_info Add(file_info file)
        {
            // Builds a new row from the page's file_info. The size is stored as 0, the upload flag
            // starts at 0 and the server URL starts empty until an upload updates them.
            tb_file_info record = new tb_file_info();

            record.fi_SN = file.SN;
            record.fi_schema = file.paperSchema;
            record.fi_side = file.current_side;
            record.fi_paper_size = file.paperSize;
            record.fi_name = file.file_name;
            record.fi_full_name = file.file_full_name;
            record.fi_ext = file.file_ext;
            record.fi_size = 0;   //文件大小无法获取还不如不要了
            record.fi_upload_flag = 0;
            record.fi_createTime = DateTime.Now; 
            record.fi_accountId = file.accountId.ToString();
            record.fi_examId = file.examId;
            record.fi_examPaperId = file.examPaperId;
            record.fi_zipId = file.zipId;
            record.fi_batchSeq = file.batchNumber;
            record.fi_isTest = file.isTest;
            record.fi_token = file.token;
            record.fi_server_url = "";

            record.fi_subjectCode = file.subjectCode;

            using (var db = SqlSugarHelper.GetClient())
            {
                // ExecuteCommandIdentityIntoEntity writes the database-assigned identity back into
                // record, so the returned row carries the fi_id that the id-based update methods
                // look rows up by.
                db.Insertable(record).ExecuteCommandIdentityIntoEntity();
            }
            return record;
        }

        /// <summary>
        /// 根据批次号获取数量，传入一面就只循环一页
        /// </summary>
        /// <param name="batchNumber"></param>
        /// <returns></returns>
        public int get_count_by_seq(string batchNumber, int? zipId, int ab)
        {
            int qty = 0;
            using (var db = SqlSugarHelper.GetClient())
            {
                qty = db.Queryable<tb_file_info>().Count(x=>x.fi_batchSeq == batchNumber && x.fi_zipId==zipId && x.fi_side == ab);
            }
            return qty;
        }

        /// <summary>
        /// Returns every row for one sheet serial. file_manager gives a back page the serial of its
        /// front, so a two-sided sheet yields both sides here, and an unknown serial gives an empty
        /// list.
        /// </summary>
        public List<tb_file_info> get_by_sn(long? SN)
        {
            List<tb_file_info> list;
            using (var db = SqlSugarHelper.GetClient())
            {
                list = db.Queryable<tb_file_info>().Where(x => x.fi_SN == SN).ToList();
            }
            return list;
        }

        public List<tb_file_info> get_by_subjectCode_batchNumber(string subjectCode, string batchNumber)
        {
            List<tb_file_info> list;
            using (var db = SqlSugarHelper.GetClient())
            {
                list = db.Queryable<tb_file_info>().Where(x => x.fi_batchSeq == batchNumber && x.fi_subjectCode == subjectCode).ToList();
            }
            return list;
        }

        public void deleteBatch(string subjectCode, string batchNumber)
        {
            using (var db = SqlSugarHelper.GetClient())
            {
                // Removes every row of the batch for this subject, both sides, whatever their
                // upload flag.
                db.Deleteable<tb_file_info>(x => x.fi_batchSeq == batchNumber && x.fi_subjectCode == subjectCode).ExecuteCommand();
            }
        }

        /// <summary>
        /// 更新上传状态
        /// </summary>
        /// <param name="id"></param>
        /// <param name="status"></param>
        public void update_upload_flag_by_id(int id, int status, string upload_url)
        {
            using (var db = SqlSugarHelper.GetClient())
            {
                // First returns null when no row has this id, and then nothing is written.
                // Updateable sends the whole loaded entity, so the flag and server URL change
                // together while the other columns keep their loaded values.
                tb_file_info entity = db.Queryable<tb_file_info>().First(x => x.fi_id == id);
                if (entity != null)
                {
                    entity.fi_upload_flag = status;
                    entity.fi_server_url = upload_url;
                    db.Updateable(entity).ExecuteCommand();
                }
            }
        }

        public void update_upload_flag_by_SN(long sn, int status)
        {
            using (var db = SqlSugarHelper.GetClient())
            {
                // Applies the status to every side sharing this serial. Unlike the id-based
                // update, fi_server_url keeps its stored value.
                List<tb_file_info> result = db.Queryable<tb_file_info>().Where(x => x.fi_SN == sn).ToList();

                foreach (var entity in result)
                {
                    entity.fi_upload_flag = status;
                    db.Updateable(entity).ExecuteCommand();
                }
            }
        }

        public void update_file_name(int id, string fileName)
        {
            using (var db = SqlSugarHelper.GetClient())
            {
                tb_file_info entity = db.Queryable<tb_file_info>().First(x => x.fi_id == id);
                if (entity != null)
                {
                    // Only fi_full_name changes; fi_name and fi_ext keep the values stored at
                    // insert.
                    entity.fi_full_name = fileName;
                    db.Updateable(entity).ExecuteCommand();
                }
            }
        }

        /// <summary>
        /// 通过批次号获取文件数量
        /// </summary>
        /// <param name="batchNumber"></param>
        /// <returns></returns>
        public int get_count_by_batchNumber(string batchNumber, string subjectCode)
        {
            int qty = 0;
            using (var db = SqlSugarHelper.GetClient())
            {
                // Counts side 1 only, so the result is sheets rather than images: a batch of 10
                // two-sided sheets has 20 rows and returns 10.
                qty = db.Queryable<tb_file_info>().Count(x => x.fi_batchSeq == batchNumber && x.fi_subjectCode == subjectCode && x.fi_side==1);
            }
            return qty;
        }

        /// <summary>
        /// 通过批次号获取已经上传的文件数量
        /// </summary>
        /// <param name="batchNumber"></param>
        /// <returns></returns>
        public qty_of_upload get_upload_count_by_batchNumber(string batchNumber, string subjectCode)
        {
            qty_of_upload qty = new qty_of_upload();
            using (var db = SqlSugarHelper.GetClient())
            {
                // Both counts use the same batch, subject and side-1 filter, so qty_success plus
                // qty_fail equals get_count_by_batchNumber. A row that was never attempted (flag
                // 0) counts as failed.
                qty.qty_success = db.Queryable<tb_file_info>().Count(x => x.fi_batchSeq == batchNumber && x.fi_subjectCode == subjectCode && x.fi_upload_flag == 1 && x.fi_side == 1);
                qty.qty_fail = db.Queryable<tb_file_info>().Count(x => x.fi_batchSeq == batchNumber && x.fi_subjectCode == subjectCode && x.fi_upload_flag != 1 && x.fi_side == 1);
            }
            return qty;
        }

        /// <summary>
        /// 未上传
        /// </summary>
        /// <param name="batchNumber"></param>
        /// <returns></returns>
        public List<tb_file_info> get_not_upload_list(string batchNumber, string subjectCode)
        {
            List<tb_file_info> list;
            using (var db = SqlSugarHelper.GetClient())
            {
                // Unlike the counts, this list includes back sides, so a pending two-sided sheet
                // appears twice.
                list = db.Queryable<tb_file_info>().Where(x => x.fi_batchSeq == batchNumber && x.fi_subjectCode == subjectCode && x.fi_upload_flag != 1).ToList();
            }
            return list;
        }

        public List<tb_file_info> get_not_upload_list2(string[] batchList, string subjectCode)
        {
            List<tb_file_info> list;
            using (var db = SqlSugarHelper.GetClient())
            {
                // Contains over the array becomes an IN filter, so pending rows of several batches
                // come back in one query.
                list = db.Queryable<tb_file_info>().Where(x => batchList.Contains(x.fi_batchSeq) && x.fi_subjectCode == subjectCode && x.fi_upload_flag != 1).ToList();
            }
            return list;
        }

        public int get_not_upload_status(string id_list)
        {
            int qty = 0;
            List<int> ids = new List<int>();
            // Parses a comma-separated id list, trimming spaces and skipping parts that are not
            // integers: " 3, 5,x" gives [3, 5]. A null list or one with no valid id returns 0
            // without touching the database.
            foreach (var part in (id_list ?? "").Split(','))
            {
                int id;
                if (int.TryParse(part.Trim(), out id))
                {
                    ids.Add(id);
                }
            }
            if (ids.Count == 0)
            {
                return qty;
            }
            using (var db = SqlSugarHelper.GetClient())
            {
                string sql = "select 1 from tb_file_info where fi_id in ({0}) and fi_upload_flag <> 1 and fi_side=1";
                // Only parsed integers go into the IN list. The query counts front-side rows among
                // those ids whose flag is not 1, so [3, 5] with 3 uploaded and 5 pending gives 1;
                // ids with no row add nothing.
                sql = string.Format(sql, string.Join(",", ids));
                qty = db.Ado.SqlQuery<tb_file_info>(sql).Count;
            }
            return qty;
        }

        public List<tb_file_info> test()
        {
            List<tb_file_info> list;
            using (var db = SqlSugarHelper.GetClient())
            {
                // Returns the first page of ten rows, unfiltered and in whatever order the
                // database supplies.
                list = db.Queryable<tb_file_info>().ToPageList(1, 10);
            }
            return list;
        }
    }
}
