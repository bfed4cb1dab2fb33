using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.WPF.PrintModel;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement
{
    /// <summary>
    /// Holds no members of its own and is used only through its nested types, such as
    /// ShReportInfoModel.QdDb.
    /// </summary>
    public class ShReportInfoModel
    {
        /// <summary>
        /// One row that pairs the Ss values with the Sh values and inherits the ZaoJia_GC_Zhys
        /// fields. All properties are plain auto-properties, so nothing here keeps SsHj equal to
        /// SsSl × SsDj or ShHj equal to ShSl × ShDj. Each total is whatever was assigned. SsCch and
        /// ShCch are bytes, so they hold only 0 to 255.
        /// </summary>
        public class QdDb : ZaoJia_GC_Zhys
        {
            /// <summary>
            /// 上算查看次数
            /// </summary>
            public byte SsCch { get; set; }

            /// <summary>
            /// 审核查看次数
            /// </summary>
            public byte ShCch { get; set; }

            #region 上算-工程量要素

            /// <summary>
            /// 相同ID
            /// </summary>
            public string SameId { get; set; }

            /// <summary>
            /// 上算ID
            /// </summary>
            public string SsId { get; set; }

            /// <summary>
            /// 上算编码
            /// </summary>
            public string SsBh { get; set; }

            /// <summary>
            /// 上算名称
            /// </summary>
            public string SsMc { get; set; }

            /// <summary>
            /// 上算特征
            /// </summary>
            public string SsTz { get; set; }

            /// <summary>
            /// 上算单位
            /// </summary>
            public string SsDw { get; set; }

            /// <summary>
            /// 上算数量
            /// </summary>
            public decimal SsSl { get; set; }

            /// <summary>
            /// 上算单价
            /// </summary>
            public decimal SsDj { get; set; }

            /// <summary>
            /// 上算合价
            /// </summary>
            public decimal SsHj { get; set; }

            #endregion

            #region 上核对要素

            /// <summary>
            /// 核对ID
            /// </summary>
            public string ShId { get; set; }

            /// <summary>
            /// 核对编码
            /// </summary>
            public string ShBh { get; set; }

            /// <summary>
            /// 核对名称
            /// </summary>
            public string ShMc { get; set; }

            /// <summary>
            /// 核对特征
            /// </summary>
            public string ShTz { get; set; }

            /// <summary>
            /// 核对单位
            /// </summary>
            public string ShDw { get; set; }

            /// <summary>
            /// 核对数量
            /// </summary>
            public decimal ShSl { get; set; }

            /// <summary>
            /// 核对单价
            /// </summary>
            public decimal ShDj { get; set; }

            /// <summary>
            /// 核对合价
            /// </summary>
            public decimal ShHj { get; set; }

            /// <summary>
            /// 造价金额
            /// </summary>
            public decimal ZjJe { get; set; }

            /// <summary>
            /// 造价说明
            /// </summary>
            public string ZjSm { get; set; }

            #endregion
        }
    }
}
