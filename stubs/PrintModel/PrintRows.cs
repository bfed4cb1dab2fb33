// Stand-ins for the host platform's print rows (Alvorio.ZaoJia.NetCore.WPF.PrintModel): the rows a report band shows, made
// from the model rows (AutoCopy) with the report's extra fields; plain data.
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;

namespace Alvorio.ZaoJia.NetCore.WPF.PrintModel
{
    /// <summary>A project node's row (工程信息): areas, cost per m², fee breakdowns, settled / submitted / audited totals.</summary>
    public class Gcxx : ZaoJia_GcBase
    {
        public string Xh { get; set; }
        public string Zy { get; set; }
        public decimal Jzmj { get; set; }
        public decimal Jzmj_Xm { get; set; }
        public decimal Zzj_Xm { get; set; }
        public decimal Dfzj { get; set; }
        public decimal Dfzj_Xm { get; set; }
        public decimal JsZzj { get; set; }
        public decimal RcjTzHj { get; set; }
        public decimal Clzgf { get; set; }
        public decimal ZljeHj { get; set; }
        public decimal ZygczgHj { get; set; }
        public decimal Rgf { get; set; }
        public decimal Clf { get; set; }
        public decimal Fcf { get; set; }
        public decimal Zcf { get; set; }
        public decimal Sbf { get; set; }
        public decimal Jxf { get; set; }
        public decimal Dezjf { get; set; }
        public decimal FbfxRgf { get; set; }
        public decimal FbfxClf { get; set; }
        public decimal FbfxFcf { get; set; }
        public decimal FbfxSbf { get; set; }
        public decimal FbfxZcf { get; set; }
        public decimal FbfxJxf { get; set; }
        public decimal FbfxGlf { get; set; }
        public decimal FbfxLr { get; set; }
        public decimal FbfxZgclf { get; set; }
        public decimal Zygczg { get; set; }
        public decimal Zxjscszg { get; set; }
        public decimal RgJc { get; set; }
        public decimal FcJc { get; set; }
        public decimal JxJc { get; set; }
        public decimal Aqwmsgjbf { get; set; }
        public decimal ScGcl { get; set; }
        public decimal ScGjl { get; set; }
        public decimal ScMcl { get; set; }
        public decimal ScSnl { get; set; }
        public decimal ScSptl { get; set; }
        public decimal ScSpsjl { get; set; }
        public decimal SsZzj { get; set; }
        public decimal ShZzj { get; set; }
        public decimal SsGf { get; set; }
        public decimal ShGf { get; set; }
        public decimal SsGfJc { get; set; }
        public decimal ShGfJc { get; set; }
        public decimal SsAqwmsgf { get; set; }
        public decimal ShAqwmsgf { get; set; }
        public decimal ZjJe { get; set; }
        public decimal ZjBl { get; set; }
    }

    /// <summary>A unit-summary row (单位工程汇总).</summary>
    public class Dwhz : ZaoJia_GC_Dwhz
    {
        public string PrintXh { get; set; }
        public string Hjmc { get; set; }
        public string PrintHjmc { get; set; }
        public string JsJsgs { get; set; }
        public string SsJsjs { get; set; }
        public string ShJsjs { get; set; }
        public string SsJsjc { get; set; }
        public string ShJsjc { get; set; }
        public decimal Zzj { get; set; }
        public decimal Zgj { get; set; }
        public decimal HjZgj { get; set; }
        public decimal JsJsjs { get; set; }
        public decimal JsFl { get; set; }
        public decimal JsJe { get; set; }
        public decimal SsFl { get; set; }
        public decimal ShFl { get; set; }
        public decimal SsJsJe { get; set; }
        public decimal ShJsJe { get; set; }
        public decimal ZjJe { get; set; }
    }

    /// <summary>A bill/measure row (分部分项和措施): settled, contract, submitted and audited values; its child bands.</summary>
    public class FbfxAndCsxm : ZaoJia_GC_Zhys
    {
        public string HtQdBh { get; set; }
        public string ZjSm { get; set; }
        public string Zybj { get; set; }
        public decimal Sl { get; set; }
        public decimal Aqwm { get; set; }
        public decimal Aqwmf { get; set; }
        public decimal DeAwf { get; set; }
        public decimal Zgf { get; set; }
        public decimal Zcf { get; set; }
        public decimal Sbf { get; set; }
        public decimal Zchj { get; set; }
        public decimal Sbhj { get; set; }
        public decimal ZyClf { get; set; }
        public decimal JsYssl { get; set; }
        public decimal JsZhdj { get; set; }
        public decimal JsZhhj { get; set; }
        public decimal JsFl { get; set; }
        public decimal JsLc { get; set; }
        public decimal JsLcbl { get; set; }
        public decimal HtZhdj { get; set; }
        public decimal HtRgf { get; set; }
        public decimal HtClf { get; set; }
        public decimal HtJxf { get; set; }
        public decimal HtGlf { get; set; }
        public decimal HtLr { get; set; }
        public decimal SsYssl { get; set; }
        public decimal SsZhdj { get; set; }
        public decimal SsZhhj { get; set; }
        public decimal SshtLc { get; set; }
        public decimal SshtLcBl { get; set; }
        public decimal ShYssl { get; set; }
        public decimal ShZhdj { get; set; }
        public decimal ShZhhj { get; set; }
        public decimal ShhtLc { get; set; }
        public decimal ShhtLcBl { get; set; }
        public decimal ZjJe { get; set; }
        public object Qdgznr { get; set; }
        public object QdGcljss { get; set; }
        public object QdRcj { get; set; }
        public object QdRgWjjcl { get; set; }
        public object QdZgcl { get; set; }
        public object QdJgcl { get; set; }
        public object QdZycl { get; set; }
        public object QdCecl { get; set; }
        public object QdZscl { get; set; }
        public object QdDjzc { get; set; }
        public object De { get; set; }
        public object QdRg { get; set; }
        public object QdCl { get; set; }
        public object QdJx { get; set; }
        public object QdAndCsxmDe { get; set; }
    }

    /// <summary>A bill/quota row with its quantity lines (分部分项).</summary>
    public class Fbfx : ZaoJia_GC_Zhys
    {
        public string Bz { get; set; }
        public string Jss { get; set; }
        public string ZjSm { get; set; }
        public decimal Sl { get; set; }
        public decimal Aqwm { get; set; }
        public decimal Aqwmf { get; set; }
        public decimal DeAwf { get; set; }
        public decimal Zchj { get; set; }
        public decimal Sbhj { get; set; }
        public decimal QdGcl { get; set; }
        public decimal JsYssl { get; set; }
        public decimal JsQdGcl { get; set; }
        public decimal SsYssl { get; set; }
        public decimal SsZhdj { get; set; }
        public decimal SsZhhj { get; set; }
        public decimal SshtLc { get; set; }
        public decimal SshtLcBl { get; set; }
        public decimal ShYssl { get; set; }
        public decimal ShZhdj { get; set; }
        public decimal ShZhhj { get; set; }
        public decimal ShhtLc { get; set; }
        public decimal ShhtLcBl { get; set; }
        public decimal ZjJe { get; set; }
        public object DeZycl { get; set; }
    }

    /// <summary>A measure row (措施项目清单): submitted and audited values.</summary>
    public class CsxmQd : ZaoJia_GC_Zhys
    {
        public string SsJsjc { get; set; }
        public string ShJsjc { get; set; }
        public string ZjSm { get; set; }
        public decimal SsYssl { get; set; }
        public decimal SsZhdj { get; set; }
        public decimal SsZhhj { get; set; }
        public decimal SshtLc { get; set; }
        public decimal SshtLcBl { get; set; }
        public decimal SsFl { get; set; }
        public decimal ShYssl { get; set; }
        public decimal ShZhdj { get; set; }
        public decimal ShZhhj { get; set; }
        public decimal ShhtLc { get; set; }
        public decimal ShhtLcBl { get; set; }
        public decimal ShFl { get; set; }
        public decimal ZjJe { get; set; }
        public object Csxmmx { get; set; }
    }

    /// <summary>An other-items row (其他项目).</summary>
    public class Qtxm : ZaoJia_GC_Qtxm
    {
        public string Bz2 { get; set; }
        public string ZjSm { get; set; }
        public decimal Jsje { get; set; }
        public decimal SsJsJe { get; set; }
        public decimal ShJsJe { get; set; }
        public decimal ZjJe { get; set; }
    }

    /// <summary>A day-work row (计日工) and its subtotal rows; the number shown is text.</summary>
    public class Jrg : ZaoJia_GC_Jrg
    {
        public new string Xh { get; set; }
        public string ZjSm { get; set; }
        public decimal Zdhj { get; set; }
        public decimal JsSl { get; set; }
        public decimal JsDj { get; set; }
        public decimal JsHj { get; set; }
        public decimal SsSl { get; set; }
        public decimal SsDj { get; set; }
        public decimal SsHj { get; set; }
        public decimal ShSl { get; set; }
        public decimal ShDj { get; set; }
        public decimal ShHj { get; set; }
        public decimal ZjJe { get; set; }
        public decimal JrgHj { get; set; }
    }

    /// <summary>An rcj summary row (人材机汇总) and the band headers over them.</summary>
    public class Rcjhz : ZaoJia_Rcj
    {
        public string Xh { get; set; }
        public string Mc1 { get; set; }
        public string Leibie { get; set; }
        public string ZgJgBz { get; set; }
        public string Fxfdfw { get; set; }
        public string SsFxfdfw { get; set; }
        public string ShFxfdfw { get; set; }
        public string SsQf { get; set; }
        public string ShQf { get; set; }
        public string ZjSm { get; set; }
        public int RcjId { get; set; }
        public int Zjbj { get; set; }
        public bool IsTc { get; set; }
        public bool Cytc { get; set; }
        public decimal Yssl { get; set; }
        public decimal XHj { get; set; }
        public decimal DeHj { get; set; }
        public decimal Jchj { get; set; }
        public decimal Cjhj { get; set; }
        public decimal Dwjc { get; set; }
        public decimal ZcHj { get; set; }
        public decimal Zcf { get; set; }
        public decimal FcHj { get; set; }
        public decimal JsSl { get; set; }
        public decimal TcSl { get; set; }
        public decimal JsHj { get; set; }
        public decimal JsSlHtj { get; set; }
        public decimal JsXxj { get; set; }
        public decimal XxjCe { get; set; }
        public decimal XHjCe { get; set; }
        public decimal JbJ_F0 { get; set; }
        public decimal Xxj_Ft { get; set; }
        public decimal Fxxs { get; set; }
        public decimal Qz_B { get; set; }
        public decimal Jqj { get; set; }
        public decimal SsSl { get; set; }
        public decimal SsXxj { get; set; }
        public decimal SsXHj { get; set; }
        public decimal SsXxjCe { get; set; }
        public decimal SsXHjCe { get; set; }
        public decimal SsDej { get; set; }
        public decimal SsJsj { get; set; }
        public decimal SsHtDj { get; set; }
        public decimal SsJcGf { get; set; }
        public decimal SsJcSj { get; set; }
        public decimal ShSl { get; set; }
        public decimal ShXxj { get; set; }
        public decimal ShXHj { get; set; }
        public decimal ShXxjCe { get; set; }
        public decimal ShXHjCe { get; set; }
        public decimal ShDej { get; set; }
        public decimal ShJsj { get; set; }
        public decimal ShHtDj { get; set; }
        public decimal ShJcGf { get; set; }
        public decimal ShJcSj { get; set; }
        public decimal ZjJe { get; set; }
        public decimal ZjJc { get; set; }
        public object AllRcj { get; set; }
        public object XmAllRcj { get; set; }
    }

    /// <summary>An rcj row of a bill (清单人材机).</summary>
    public class Rcj : ZaoJia_Rcj
    {
        public bool IsZycl { get; set; }
    }

    /// <summary>A material row of the provisional/owner-supplied tables (暂估/甲供材料).</summary>
    public class Zbcl : ZaoJia_Rcj
    {
        public string Xh { get; set; }
        public string Mc1 { get; set; }
        public decimal Dj { get; set; }
        public decimal XHj { get; set; }
        public decimal JsSl { get; set; }
        public decimal JsXxj { get; set; }
        public decimal JsXHj { get; set; }
        public decimal XxjCe { get; set; }
        public decimal XHjCe { get; set; }
        public decimal JsJgSl { get; set; }
    }

    /// <summary>A specialist provisional-estimate row (专业工程暂估价).</summary>
    public class Zygczgj : ZaoJia_GC_Zygczg
    {
        public decimal Jsje { get; set; }
    }

    /// <summary>A general-contractor service-fee row (总承包服务费).</summary>
    public class Zongcbfwf : ZaoJia_GC_Zcbfwf
    {
        public decimal Jsje { get; set; }
        public decimal Jsfl { get; set; }
        public decimal JsXmjz { get; set; }
    }

    /// <summary>A claim/site-visa row (索赔与现场签证).</summary>
    public class Suopxcqz : ZaoJia_GC_Spxcqz
    {
        public decimal JsSl { get; set; }
        public decimal JsDj { get; set; }
        public decimal JsHj { get; set; }
    }

    /// <summary>A provisional-sum row (暂列金额).</summary>
    public class Zanlje : ZaoJia_GC_Zlje
    {
        public decimal Jsje { get; set; }
    }
}
