/*
 * Response envelopes with a numeric Status, a Message and a Data payload: untyped in
 * ResponseEntity and of type T in ResponseEntity<T>. Get_OK builds Status 1 with the message "ok".
 * Other code uses its own status numbers, such as biz_disk's 200 for success and 5xx values for
 * disk problems.
 */
using System;

namespace QUANONEX.Scanner.Biz {
    /// <summary>
    /// 响应实体类
    /// </summary>
    public class ResponseEntity {
        /// <summary>
        /// 响应状态
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// 响应消息
        /// </summary>
        public String Message { get; set; }
        /// <summary>
        /// 响应结果
        /// </summary>
        public object Data { get; set; }

        /// <summary>
        /// 响应成功
        /// </summary>
        /// <returns></returns>
        public static ResponseEntity Get_OK() {
            return new ResponseEntity() {
                Status = 1,
                Message = "ok"
            };
        }
    }

    /// <summary>
    /// 响应实体类
    /// </summary>
    public class ResponseEntity<T> {
        /// <summary>
        /// 响应状态
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// 响应消息
        /// </summary>
        public String Message { get; set; }
        /// <summary>
        /// 响应结果
        /// </summary>
        public T Data { get; set; }


        /// <summary>
        /// 响应成功
        /// </summary>
        /// <returns></returns>
        public static ResponseEntity Get_OK() {
            // Returns the non-generic ResponseEntity, not ResponseEntity<T>, so callers that need
            // the typed form must build it themselves.
            return new ResponseEntity() {
                Status = 1,
                Message = "ok"
            };
        }
    }
}
