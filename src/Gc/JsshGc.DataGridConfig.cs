/*
 * Picks which grid node name to use by mapping an incoming name to a more specific variant, based
 * on what a ZaoJia_GcBase object reports, on a Jsfs flag, and on a few entries from a
 * caller-supplied dictionary. Its one method, GetDataGridPz, walks a fixed decision tree and
 * returns either one of the string literals in that tree or the name it was given. Only the XmRcj
 * and RcjHz names read the dictionary: both need leibie and bm, and RcjHz also needs isfqrow. The
 * method assigns no fields, so its result depends only on its arguments and on the values curGc
 * reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvorio.NetCore.Factory;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Interface.ModuleInterface;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions;
using Alvorio.ZaoJia.NetCore.StandardFunctions.ViewFunctions.MethodCallBack;
using Alvorio.ZaoJia.NetCore.InterfaceAndModel.Model;
using Alvorio.ZaoJia.NetCore.StandardFunctions;
using Alvorio.ZaoJia.NetCore.CommonAPI;
using Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Interfaces;

using static Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers.GcModelHelper;
using static Alvorio.ZaoJia.NetCore.WPF.Jssh.GcModelExtensions;
using static Alvorio.ZaoJia.NetCore.WPF.Jssh.Common.Helpers.GclbKindHelper;

namespace Alvorio.ZaoJia.NetCore.WPF.Jssh.Implement.Gc
{
    public partial class JsshGc : IJsshGc, IGcStateFun, IMethodCallbackRefresh
    {
        #region 返回界面xml获取哪个字段名
        /// <summary>
        /// Returns the node name to use in place of CurrentNode. The first top-level branch that
        /// matches decides the path: six exact-name cases for Qdxm, Csxm and HtwQdxm, then XmRcj,
        /// then RcjHz, and a final block for every other name. Wherever Jsfs is consulted it is
        /// compared only with the text "1". That value picks names containing Yb, and any other
        /// value, null included, picks names containing Jy. When no rule applies, the input comes
        /// back unchanged. Being virtual, the whole mapping can be replaced by an override.
        /// </summary>
        public virtual string GetDataGridPz(ZaoJia_GcBase curGc, string CurrentNode, string Jsfs, Dictionary<string, object> dic)
        {
            //是否非空
            if (curGc == null)
            {
                // A null curGc returns before any predicate is called or dic is read. So a null
                // object yields the caller's name unchanged, null included, even for XmRcj or
                // RcjHz with a null dic.
                return CurrentNode;
            }
            //清单计算合同外
            if ("Qdxm".Equals(CurrentNode) && !(curGc.IsHt()) && curGc.IsJs())
            {
                // Branch order settles overlaps. Take a Qdxm node where IsHt is false and IsJs and
                // IsSh are both true: it becomes HtwQdxm here, because this test comes before the
                // IsSh tests. A Qdxm node where IsHt is true and IsSh is false matches none of the
                // six cases. It reaches the final else block, matches nothing there either, and
                // comes back as Qdxm.
                CurrentNode = "HtwQdxm";
                //措施计算合同外
            }
            else if ("Csxm".Equals(CurrentNode) && !(curGc.IsHt()) && curGc.IsJs())
            {
                // Same shape as the Qdxm rule, for Csxm. Because it comes before the ShHtwCsxm
                // rule, a Csxm node where IsHt is false and IsJs and IsSh are both true ends as
                // HtwCsxm, never ShHtwCsxm.
                CurrentNode = "HtwCsxm";
                //清单审核
            }
            else if ("Qdxm".Equals(CurrentNode) && curGc.IsHt() && curGc.IsSh())
            {
                // For Qdxm the only way to a Sh name is IsHt and IsSh both true. Worked case: Qdxm
                // with IsHt false, IsJs false and IsSh true fails the first test (IsJs is false)
                // and this one (IsHt is false). It is not HtwQdxm either, so it comes back
                // unchanged as Qdxm, not as ShHtwQdxm.
                CurrentNode = "ShQdxm";
                //合同外清单审核
            }
            else if ("HtwQdxm".Equals(CurrentNode) && !(curGc.IsHt()) && curGc.IsSh())
            {
                // This is the only rule in the chain whose input is already an Htw name. It needs
                // IsHt false and IsSh true, and IsJs is not consulted. With IsHt true, HtwQdxm
                // falls through to the final block and comes back unchanged.
                CurrentNode = "ShHtwQdxm";
                //措施审核
            }
            else if ("Csxm".Equals(CurrentNode) && curGc.IsHt() && curGc.IsSh())
            {
                // Csxm with IsHt and IsSh both true. Unlike Qdxm, Csxm has its own rule for IsHt
                // false with IsSh true, right after this one. So Csxm can reach a ShHtw name
                // directly, while ShHtwQdxm is reached only when the caller already passes
                // HtwQdxm.
                CurrentNode = "ShCsxm";
                //合同外措施审核
            }
            else if ("Csxm".Equals(CurrentNode) && !(curGc.IsHt()) && curGc.IsSh())
            {
                // Worked case: Csxm with IsHt false, IsJs false and IsSh true fails the HtwCsxm
                // and ShCsxm tests and becomes ShHtwCsxm.
                CurrentNode = "ShHtwCsxm";
                //项目人材机
            }
            else if ("XmRcj".Equals(CurrentNode))
            {
                // Indexing dic throws KeyNotFoundException when leibie or bm is missing. Calling
                // ToString on a stored null throws NullReferenceException, and a null dic throws
                // as well. All of this happens before any category is tested, so every XmRcj call
                // needs both entries present and non-null.
                string jsdxmlb = dic["leibie"].ToString();
                // In this branch bm only builds the setting key on the next step; it never selects
                // a name by itself.
                string bm = dic["bm"].ToString();
                // Reads the setting named bm followed by RCJTZFS from the JSSH group, so bm SSRGTC
                // reads SSRGTCRCJTZFS. int.TryParse leaves 0 when the text is null or not an
                // integer, so an unset or malformed setting behaves exactly like an explicit 0.
                // The lookup runs even for categories that never use the value, such as the
                // all-items and 暂估材料调差 ones.
                int.TryParse(curGc.GetValue("JSSH", bm + "RCJTZFS"), out int jsshrcjtzfs);
                // leibie must equal one of five exact strings. Any other text matches nothing and
                // the method returns XmRcj. This branch tests for 合同内所有人材机, while the RcjHz branch
                // tests for 所有人材机, so a caller must pass the string that belongs to the node it
                // sends.
                if ("合同内所有人材机".Equals(jsdxmlb))
                {
                    // Jsfs is a string, and only the exact text "1" selects the Yb names; "0", an
                    // empty string and null all select the Jy names.
                    if ("1".Equals(Jsfs))
                    {
                        // The all-items outcomes differ only in the Yb or Jy prefix and in whether
                        // Sh follows it. jsshrcjtzfs is ignored in this category.
                        CurrentNode = curGc.IsSh() ? "YbShXmRcj" : "YbXmRcj";
                    }
                    else
                    {
                        // Any Jsfs other than "1" lands here. With IsSh false the result is
                        // JyXmRcj, and with IsSh true it is JyShXmRcj.
                        CurrentNode = curGc.IsSh() ? "JyShXmRcj" : "JyXmRcj";
                    }
                }
                else if ("人工调差".Equals(jsdxmlb))
                {
                    // Each of the three adjustment categories splits on jsshrcjtzfs 0, 1, 2 and 3,
                    // giving names ending in ZjxxJgCetz, Jqjtz, Jsjtz and JgZsCetz in that order.
                    // A parsed value outside 0 to 3, such as 4 or -1, matches none of the tests
                    // and leaves XmRcj unchanged.
                    if (jsshrcjtzfs == 0)
                    {
                        // The nested conditional reads as: if Jsfs is "1" then (IsSh ? first :
                        // second) else (IsSh ? third : fourth). Only one inner conditional runs,
                        // so IsSh is called once here. Worked case: Jsfs "2", IsSh false and value
                        // 0 give the fourth literal, JyXmRcjRgtcZjxxJgCetz.
                        CurrentNode = "1".Equals(Jsfs) ? curGc.IsSh() ? "YbShXmRcjRgtcZjxxJgCetz" : "YbXmRcjRgtcZjxxJgCetz" :
                        curGc.IsSh() ? "JyShXmRcjRgtcZjxxJgCetz" : "JyXmRcjRgtcZjxxJgCetz";
                    }
                    else if (jsshrcjtzfs == 1)
                    {
                        // Value 1. With Jsfs "1" and IsSh true the result is YbShXmRcjRgtcJqjtz,
                        // where Sh sits right after the Yb or Jy prefix.
                        CurrentNode = "1".Equals(Jsfs) ? curGc.IsSh() ? "YbShXmRcjRgtcJqjtz" : "YbXmRcjRgtcJqjtz" :
                        curGc.IsSh() ? "JyShXmRcjRgtcJqjtz" : "JyXmRcjRgtcJqjtz";
                    }
                    else if (jsshrcjtzfs == 2)
                    {
                        // Value 2. With Jsfs "1" and IsSh false the result is YbXmRcjRgtcJsjtz.
                        CurrentNode = "1".Equals(Jsfs) ? curGc.IsSh() ? "YbShXmRcjRgtcJsjtz" : "YbXmRcjRgtcJsjtz" :
                        curGc.IsSh() ? "JyShXmRcjRgtcJsjtz" : "JyXmRcjRgtcJsjtz";
                    }
                    else if (jsshrcjtzfs == 3)
                    {
                        // Value 3 is the last value handled. The material and machine categories
                        // reuse the JgZsCetz suffix, so the suffix alone does not identify the
                        // category; the Rgtc, Cltc or Jxtc part does.
                        CurrentNode = "1".Equals(Jsfs) ? curGc.IsSh() ? "YbShXmRcjRgtcJgZsCetz" : "YbXmRcjRgtcJgZsCetz" :
                        curGc.IsSh() ? "JyShXmRcjRgtcJgZsCetz" : "JyXmRcjRgtcJgZsCetz";
                    }
                }
                else if ("材料调差".Equals(jsdxmlb))
                {
                    // Material adjustments follow the labour block branch for branch, with Cltc in
                    // place of Rgtc in every literal. Changing the suffix scheme therefore means
                    // changing all three adjustment blocks to keep the names parallel.
                    if (jsshrcjtzfs == 0)
                    {
                        // Worked case: the setting holds "0", Jsfs is "1" and IsSh is false,
                        // giving YbXmRcjCltcZjxxJgCetz.
                        CurrentNode = "1".Equals(Jsfs) ? curGc.IsSh() ? "YbShXmRcjCltcZjxxJgCetz" : "YbXmRcjCltcZjxxJgCetz" :
                        curGc.IsSh() ? "JyShXmRcjCltcZjxxJgCetz" : "JyXmRcjCltcZjxxJgCetz";
                    }
                    else if (jsshrcjtzfs == 1)
                    {
                        CurrentNode = "1".Equals(Jsfs) ? curGc.IsSh() ? "YbShXmRcjCltcJqjtz" : "YbXmRcjCltcJqjtz" :
                        curGc.IsSh() ? "JyShXmRcjCltcJqjtz" : "JyXmRcjCltcJqjtz";
                    }
                    else if (jsshrcjtzfs == 2)
                    {
                        CurrentNode = "1".Equals(Jsfs) ? curGc.IsSh() ? "YbShXmRcjCltcJsjtz" : "YbXmRcjCltcJsjtz" :
                        curGc.IsSh() ? "JyShXmRcjCltcJsjtz" : "JyXmRcjCltcJsjtz";
                    }
                    else if (jsshrcjtzfs == 3)
                    {
                        // Value 3 for materials. With Jsfs "0" and IsSh true the result is
                        // JyShXmRcjCltcJgZsCetz.
                        CurrentNode = "1".Equals(Jsfs) ? curGc.IsSh() ? "YbShXmRcjCltcJgZsCetz" : "YbXmRcjCltcJgZsCetz" :
                        curGc.IsSh() ? "JyShXmRcjCltcJgZsCetz" : "JyXmRcjCltcJgZsCetz";
                    }
                }
                else if ("机械调差".Equals(jsdxmlb))
                {
                    // Machine adjustments use the same four-way split on the setting value, with
                    // Jxtc in the literals. A value outside 0 to 3 again leaves XmRcj.
                    if (jsshrcjtzfs == 0)
                    {
                        CurrentNode = "1".Equals(Jsfs) ? curGc.IsSh() ? "YbShXmRcjJxtcZjxxJgCetz" : "YbXmRcjJxtcZjxxJgCetz" :
                        curGc.IsSh() ? "JyXmRcjShJxtcZjxxJgCetz" : "JyXmRcjJxtcZjxxJgCetz";
                    }
                    else if (jsshrcjtzfs == 1)
                    {
                        // Worked case: setting "1", Jsfs "1" and IsSh false give YbXmRcjJxtcJqjtz.
                        CurrentNode = "1".Equals(Jsfs) ? curGc.IsSh() ? "YbShXmRcjJxtcJqjtz" : "YbXmRcjJxtcJqjtz" :
                        curGc.IsSh() ? "JyShXmRcjJxtcJqjtz" : "JyXmRcjJxtcJqjtz";
                    }
                    else if (jsshrcjtzfs == 2)
                    {
                        CurrentNode = "1".Equals(Jsfs) ? curGc.IsSh() ? "YbShXmRcjJxtcJsjtz" : "YbXmRcjJxtcJsjtz" :
                        curGc.IsSh() ? "JyShXmRcjJxtcJsjtz" : "JyXmRcjJxtcJsjtz";
                    }
                    else if (jsshrcjtzfs == 3)
                    {
                        CurrentNode = "1".Equals(Jsfs) ? curGc.IsSh() ? "YbShXmRcjJxtcJgZsCetz" : "YbXmRcjJxtcJgZsCetz" :
                        curGc.IsSh() ? "JyShXmRcjJxtcJgZsCetz" : "JyXmRcjJxtcJgZsCetz";
                    }
                }
                else if ("暂估材料调差".Equals(jsdxmlb))
                {
                    // This category yields one of four names whatever jsshrcjtzfs holds, so the
                    // setting read earlier has no effect here.
                    CurrentNode = "1".Equals(Jsfs) ? curGc.IsSh() ? "YbShXmRcjZgcltc" : "YbXmRcjZgcltc" :
                    curGc.IsSh() ? "JyShXmRcjZgcltc" : "JyXmRcjZgcltc";
                }
                //人材机汇总
            }
            else if ("RcjHz".Equals(CurrentNode))
            {
                // RcjHz reads the same two dic entries as XmRcj, with the same exceptions for a
                // missing key, a null value or a null dic.
                string jsdxmlb = dic["leibie"].ToString();
                string bm = dic["bm"].ToString();
                // bool.Parse accepts only the texts true and false, ignoring case and surrounding
                // white space. Anything else, for example "1" or an empty string, throws
                // FormatException. The parse runs before the category is examined, so even 所有人材机,
                // which never uses isqd, fails on a bad isfqrow.
                bool isqd = bool.Parse(dic["isfqrow"].ToString());
                // The three flags are read once and reused by every category below. isjsdfq
                // decides which of the two main subtrees each adjustment category takes. isssfq
                // and isshfq are consulted only on paths where IsSh is true.
                var isjsdfq = curGc.IsJsfq();
                var isssfq = curGc.IsSsfq();
                var isshfq = curGc.IsShfq();
                if (curGc.IsSh())
                {
                    // When IsSh is true, the value from IsJsfq is thrown away and replaced by
                    // isssfq or isshfq. Worked case: IsSh true, IsJsfq true and both other flags
                    // false give isjsdfq false, so the non-fq names are used.
                    isjsdfq = isssfq || isshfq;
                }
                // Unlike XmRcj, the value here comes from curGc.RcjTzfs for bm rather than from
                // GetValue with a built key. The same TryParse fallback to 0 applies. A value
                // outside 0 to 3 leaves RcjHz on every path that switches on it, except the non-Sh
                // fq fallbacks, which treat every value other than 3 alike.
                int.TryParse(curGc.RcjTzfs<string>(bm), out int jsshrcjtzfs);
                // The all-items case ignores isqd, isjsdfq and the adjustment value; only Jsfs and
                // IsSh shape the name.
                if ("所有人材机".Equals(jsdxmlb))
                {
                    if ("1".Equals(Jsfs))
                    {
                        CurrentNode = curGc.IsSh() ? "YbShRcjHz" : "YbRcjHz";
                    }
                    else
                    {
                        CurrentNode = curGc.IsSh() ? "JyShRcjHz" : "JyRcjHz";
                    }
                }
                else if ("人工调差".Equals(jsdxmlb))
                {
                    // Non-fq path for labour: four suffixes by value, each with a Sh form and a
                    // plain form per prefix. For values 0 to 2 the Sh forms leave out the RcjHz
                    // part that the plain forms carry. For example, value 1 with Jsfs "1" gives
                    // YbShRgtcJqjtz when IsSh is true, but YbRcjHzRgtcJqjtz when IsSh is false.
                    if (!isjsdfq)
                    {
                        if (jsshrcjtzfs == 0)
                        {
                            if ("1".Equals(Jsfs))
                            {
                                if (curGc.IsSh())
                                {
                                    // Worked case: isjsdfq false, value 0, Jsfs "1" and IsSh true
                                    // give YbShRgtcZjxxJgCetz.
                                    CurrentNode = "YbShRgtcZjxxJgCetz";
                                }
                                else
                                {
                                    CurrentNode = "YbRcjHzRgtcZjxxJgCetz";
                                }
                            }
                            else
                            {
                                if (curGc.IsSh())
                                {
                                    CurrentNode = "JyShRgtcZjxxJgCetz";
                                }
                                else
                                {
                                    CurrentNode = "JyRcjHzRgtcZjxxJgCetz";
                                }
                            }
                        }
                        else if (jsshrcjtzfs == 1)
                        {
                            if ("1".Equals(Jsfs))
                            {
                                if (curGc.IsSh())
                                {
                                    CurrentNode = "YbShRgtcJqjtz";
                                }
                                else
                                {
                                    CurrentNode = "YbRcjHzRgtcJqjtz";
                                }
                            }
                            else
                            {
                                if (curGc.IsSh())
                                {
                                    CurrentNode = "JyShRgtcJqjtz";
                                }
                                else
                                {
                                    CurrentNode = "JyRcjHzRgtcJqjtz";
                                }
                            }
                        }
                        else if (jsshrcjtzfs == 2)
                        {
                            if ("1".Equals(Jsfs))
                            {
                                if (curGc.IsSh())
                                {
                                    CurrentNode = "YbShRgtcJsjtz";
                                }
                                else
                                {
                                    CurrentNode = "YbRcjHzRgtcJsjtz";
                                }
                            }
                            else
                            {
                                if (curGc.IsSh())
                                {
                                    CurrentNode = "JyShRgtcJsjtz";
                                }
                                else
                                {
                                    CurrentNode = "JyRcjHzRgtcJsjtz";
                                }
                            }
                        }
                        else if (jsshrcjtzfs == 3)
                        {
                            // Value 3 on the non-fq path. Here neither the Sh nor the plain form
                            // contains RcjHz: YbShRgtcJgZsCetz versus YbRgtcJgZsCetz for Jsfs "1".
                            if ("1".Equals(Jsfs))
                            {
                                if (curGc.IsSh())
                                {
                                    CurrentNode = "YbShRgtcJgZsCetz";
                                }
                                else
                                {
                                    CurrentNode = "YbRgtcJgZsCetz";
                                }
                            }
                            else
                            {
                                if (curGc.IsSh())
                                {
                                    CurrentNode = "JyShRgtcJgZsCetz";
                                }
                                else
                                {
                                    CurrentNode = "JyRgtcJgZsCetz";
                                }
                            }
                        }
                    }
                    else
                    {
                        // The fq path is tested in a fixed order: isqd first, then IsSh, then the
                        // plain fallback. A true isfqrow therefore picks a FqRow name even when
                        // IsSh is true, and these FqRow names carry no Sh, Ss or Sd marker.
                        if (isqd)
                        {
                            if (jsshrcjtzfs == 0)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    // Worked case: isqd true, value 0 and Jsfs "1" give
                                    // YbRgtcFqRowZjxxJgCetz, whatever IsSh returns.
                                    CurrentNode = "YbRgtcFqRowZjxxJgCetz";
                                }
                                else
                                {
                                    CurrentNode = "JyRgtcFqRowZjxxJgCetz";
                                }
                            }
                            else if (jsshrcjtzfs == 1)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    CurrentNode = "YbRgtcFqRowJqjtz";
                                }
                                else
                                {
                                    CurrentNode = "JyRgtcFqRowJqjtz";
                                }
                            }
                            else if (jsshrcjtzfs == 2)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    CurrentNode = "YbRgtcFqRowJsjtz";
                                }
                                else
                                {
                                    CurrentNode = "JyRgtcFqRowJsjtz";
                                }
                            }
                            else if (jsshrcjtzfs == 3)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    CurrentNode = "YbRgtcFqRowJgZsCetz";
                                }
                                else
                                {
                                    CurrentNode = "JyRgtcFqRowJgZsCetz";
                                }
                            }
                        }
                        else if (curGc.IsSh())
                        {
                            // Sh fq path with isqd false. isjsdfq was set to isssfq or isshfq when
                            // IsSh was true. So if IsSh still reports true here, at least one of
                            // the two flags is true. The three-way test then picks Sh when both
                            // are true, Ss when only isssfq is true, and Sd otherwise.
                            if (jsshrcjtzfs == 0)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    if (curGc.IsSh())
                                    {
                                        // Worked case: value 0, Jsfs "1", and isssfq and isshfq
                                        // both true give YbRgtcShFqZjxxJgCetz.
                                        if (isssfq && isshfq)
                                        {
                                            CurrentNode = "YbRgtcShFqZjxxJgCetz";
                                        }
                                        else
                                        {
                                            if (isssfq && !isshfq)
                                            {
                                                CurrentNode = "YbRgtcSsFqZjxxJgCetz";
                                            }
                                            else
                                            {
                                                // The Sd outcome. With isjsdfq true, failing both
                                                // earlier tests means isssfq is false and isshfq is
                                                // true.
                                                CurrentNode = "YbRgtcSdFqZjxxJgCetz";
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Jsfs other than "1" repeats the same three-way split with Jy
                                    // literals. For a value outside 0 to 3 none of the value tests
                                    // match, and the name stays RcjHz.
                                    if (curGc.IsSh())
                                    {
                                        if (isssfq && isshfq)
                                        {
                                            CurrentNode = "JyRgtcShFqZjxxJgCetz";
                                        }
                                        else
                                        {
                                            if (isssfq && !isshfq)
                                            {
                                                CurrentNode = "JyRgtcSsFqZjxxJgCetz";
                                            }
                                            else
                                            {
                                                CurrentNode = "JyRgtcSdFqZjxxJgCetz";
                                            }
                                        }
                                    }
                                }
                            }
                            else if (jsshrcjtzfs == 1)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    if (curGc.IsSh())
                                    {
                                        if (isssfq && isshfq)
                                        {
                                            CurrentNode = "YbRgtcShFqJqjtz";
                                        }
                                        else
                                        {
                                            if (isssfq && !isshfq)
                                            {
                                                // Worked case: value 1, Jsfs "1", isssfq true and
                                                // isshfq false give YbRgtcSsFqJqjtz.
                                                CurrentNode = "YbRgtcSsFqJqjtz";
                                            }
                                            else
                                            {
                                                CurrentNode = "YbRgtcSdFqJqjtz";
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    if (curGc.IsSh())
                                    {
                                        if (isssfq && isshfq)
                                        {
                                            CurrentNode = "JyRgtcShFqJqjtz";
                                        }
                                        else
                                        {
                                            if (isssfq && !isshfq)
                                            {
                                                CurrentNode = "JyRgtcSsFqJqjtz";
                                            }
                                            else
                                            {
                                                CurrentNode = "JyRgtcSdFqJqjtz";
                                            }
                                        }
                                    }
                                }
                            }
                            else if (jsshrcjtzfs == 2)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    if (curGc.IsSh())
                                    {
                                        if (isssfq && isshfq)
                                        {
                                            CurrentNode = "YbRgtcShFqJsjtz";
                                        }
                                        else
                                        {
                                            if (isssfq && !isshfq)
                                            {
                                                CurrentNode = "YbRgtcSsFqJsjtz";
                                            }
                                            else
                                            {
                                                // Worked case: value 2, Jsfs "1", isssfq false and
                                                // isshfq true give YbRgtcSdFqJsjtz.
                                                CurrentNode = "YbRgtcSdFqJsjtz";
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    if (curGc.IsSh())
                                    {
                                        if (isssfq && isshfq)
                                        {
                                            CurrentNode = "JyRgtcShFqJsjtz";
                                        }
                                        else
                                        {
                                            if (isssfq && !isshfq)
                                            {
                                                CurrentNode = "JyRgtcSsFqJsjtz";
                                            }
                                            else
                                            {
                                                CurrentNode = "JyRgtcSdFqJsjtz";
                                            }
                                        }
                                    }
                                }
                            }
                            else if (jsshrcjtzfs == 3)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    if (curGc.IsSh())
                                    {
                                        if (isssfq && isshfq)
                                        {
                                            CurrentNode = "YbRgtcShFqJgZsCetz";
                                        }
                                        else
                                        {
                                            if (isssfq && !isshfq)
                                            {
                                                CurrentNode = "YbRgtcSsFqJgZsCetz";
                                            }
                                            else
                                            {
                                                CurrentNode = "YbRgtcSdFqJgZsCetz";
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    if (curGc.IsSh())
                                    {
                                        if (isssfq && isshfq)
                                        {
                                            // Worked case: value 3, Jsfs "0" and both flags true
                                            // give JyRgtcShFqJgZsCetz.
                                            CurrentNode = "JyRgtcShFqJgZsCetz";
                                        }
                                        else
                                        {
                                            if (isssfq && !isshfq)
                                            {
                                                CurrentNode = "JyRgtcSsFqJgZsCetz";
                                            }
                                            else
                                            {
                                                CurrentNode = "JyRgtcSdFqJgZsCetz";
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Non-Sh fq fallback with isqd false. Only value 3 gets its own name.
                            // Values 0, 1 and 2, and any out-of-range or unparsed value, all share
                            // the plain Fq name. So on this path an unexpected value still changes
                            // the name.
                            if (jsshrcjtzfs == 3)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    CurrentNode = "YbRgtcFqJgZsCetz";
                                }
                                else
                                {
                                    CurrentNode = "JyRgtcFqJgZsCetz";
                                }
                            }
                            else
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    // Worked case: IsSh false, IsJsfq true, isqd false, value 7
                                    // and Jsfs "1" give YbRgtcFq.
                                    CurrentNode = "YbRgtcFq";
                                }
                                else
                                {
                                    CurrentNode = "JyRgtcFq";
                                }
                            }
                        }
                    }
                }
                else if ("材料调差".Equals(jsdxmlb))
                {
                    // Material adjustments on RcjHz repeat the labour tree branch for branch with
                    // Cltc literals. On the non-fq path neither the Sh forms nor the plain forms
                    // contain RcjHz; for example, value 1 with Jsfs "1" gives YbShCltcJqjtz or
                    // YbCltcJqjtz.
                    if (!isjsdfq)
                    {
                        if (jsshrcjtzfs == 0)
                        {
                            if ("1".Equals(Jsfs))
                            {
                                if (curGc.IsSh())
                                {
                                    CurrentNode = "YbShCltcZjxxJgCetz";
                                }
                                else
                                {
                                    CurrentNode = "YbCltcZjxxJgCetz";
                                }
                            }
                            else
                            {
                                if (curGc.IsSh())
                                {
                                    CurrentNode = "JyShCltcZjxxJgCetz";
                                }
                                else
                                {
                                    CurrentNode = "JyCltcZjxxJgCetz";
                                }
                            }
                        }
                        else if (jsshrcjtzfs == 1)
                        {
                            if ("1".Equals(Jsfs))
                            {
                                if (curGc.IsSh())
                                {
                                    CurrentNode = "YbShCltcJqjtz";
                                }
                                else
                                {
                                    CurrentNode = "YbCltcJqjtz";
                                }
                            }
                            else
                            {
                                if (curGc.IsSh())
                                {
                                    CurrentNode = "JyShCltcJqjtz";
                                }
                                else
                                {
                                    CurrentNode = "JyCltcJqjtz";
                                }
                            }
                        }
                        else if (jsshrcjtzfs == 2)
                        {
                            if ("1".Equals(Jsfs))
                            {
                                if (curGc.IsSh())
                                {
                                    CurrentNode = "YbShCltcJsjtz";
                                }
                                else
                                {
                                    CurrentNode = "YbCltcJsjtz";
                                }
                            }
                            else
                            {
                                if (curGc.IsSh())
                                {
                                    CurrentNode = "JyShCltcJsjtz";
                                }
                                else
                                {
                                    CurrentNode = "JyCltcJsjtz";
                                }
                            }
                        }
                        else if (jsshrcjtzfs == 3)
                        {
                            if ("1".Equals(Jsfs))
                            {
                                if (curGc.IsSh())
                                {
                                    CurrentNode = "YbShCltcJgZsCetz";
                                }
                                else
                                {
                                    CurrentNode = "YbCltcJgZsCetz";
                                }
                            }
                            else
                            {
                                if (curGc.IsSh())
                                {
                                    CurrentNode = "JyShCltcJgZsCetz";
                                }
                                else
                                {
                                    CurrentNode = "JyCltcJgZsCetz";
                                }
                            }
                        }
                    }
                    else
                    {
                        // As for labour, isqd is tested before IsSh, so a row request gets a
                        // CltcFqRow name with no Sh, Ss or Sd marker.
                        if (isqd)
                        {
                            if (jsshrcjtzfs == 0)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    CurrentNode = "YbCltcFqRowZjxxJgCetz";
                                }
                                else
                                {
                                    CurrentNode = "JyCltcFqRowZjxxJgCetz";
                                }
                            }
                            else if (jsshrcjtzfs == 1)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    CurrentNode = "YbCltcFqRowJqjtz";
                                }
                                else
                                {
                                    CurrentNode = "JyCltcFqRowJqjtz";
                                }
                            }
                            else if (jsshrcjtzfs == 2)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    CurrentNode = "YbCltcFqRowJsjtz";
                                }
                                else
                                {
                                    CurrentNode = "JyCltcFqRowJsjtz";
                                }
                            }
                            else if (jsshrcjtzfs == 3)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    CurrentNode = "YbCltcFqRowJgZsCetz";
                                }
                                else
                                {
                                    CurrentNode = "JyCltcFqRowJgZsCetz";
                                }
                            }
                        }
                        else if (curGc.IsSh())
                        {
                            // Material Sh fq path, using the same Sh, Ss and Sd choice as labour,
                            // driven by isssfq and isshfq.
                            if (jsshrcjtzfs == 0)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    if (curGc.IsSh())
                                    {
                                        if (isssfq && isshfq)
                                        {
                                            CurrentNode = "YbCltcShFqZjxxJgCetz";
                                        }
                                        else
                                        {
                                            if (isssfq && !isshfq)
                                            {
                                                CurrentNode = "YbCltcSsFqZjxxJgCetz";
                                            }
                                            else
                                            {
                                                CurrentNode = "YbCltcSdFqZjxxJgCetz";
                                            }
                                        }
                                    }
                                }

                                else
                                {
                                    if (curGc.IsSh())
                                    {
                                        if (isssfq && isshfq)
                                        {
                                            CurrentNode = "JyCltcShFqZjxxJgCetz";
                                        }
                                        else
                                        {
                                            if (isssfq && !isshfq)
                                            {
                                                CurrentNode = "JyCltcSsFqZjxxJgCetz";
                                            }
                                            else
                                            {
                                                CurrentNode = "JyCltcSdFqZjxxJgCetz";
                                            }
                                        }
                                    }
                                }
                            }
                            else if (jsshrcjtzfs == 1)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    if (curGc.IsSh())
                                    {
                                        if (isssfq && isshfq)
                                        {
                                            CurrentNode = "YbCltcShFqJqjtz";
                                        }
                                        else
                                        {
                                            if (isssfq && !isshfq)
                                            {
                                                CurrentNode = "YbCltcSsFqJqjtz";
                                            }
                                            else
                                            {
                                                CurrentNode = "YbCltcSdFqJqjtz";
                                            }
                                        }
                                    }
                                }

                                else
                                {
                                    if (curGc.IsSh())
                                    {
                                        if (isssfq && isshfq)
                                        {
                                            CurrentNode = "JyCltcShFqJqjtz";
                                        }
                                        else
                                        {
                                            if (isssfq && !isshfq)
                                            {
                                                // Worked case: Jsfs "0", value 1, isssfq true and
                                                // isshfq false give JyCltcSsFqJqjtz.
                                                CurrentNode = "JyCltcSsFqJqjtz";
                                            }
                                            else
                                            {
                                                CurrentNode = "JyCltcSdFqJqjtz";
                                            }
                                        }
                                    }
                                }
                            }
                            else if (jsshrcjtzfs == 2)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    if (curGc.IsSh())
                                    {
                                        if (isssfq && isshfq)
                                        {
                                            CurrentNode = "YbCltcShFqJsjtz";
                                        }
                                        else
                                        {
                                            if (isssfq && !isshfq)
                                            {
                                                CurrentNode = "YbCltcSsFqJsjtz";
                                            }
                                            else
                                            {
                                                CurrentNode = "YbCltcSdFqJsjtz";
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    if (curGc.IsSh())
                                    {
                                        if (isssfq && isshfq)
                                        {
                                            CurrentNode = "JyCltcShFqJsjtz";
                                        }
                                        else
                                        {
                                            if (isssfq && !isshfq)
                                            {
                                                CurrentNode = "JyCltcSsFqJsjtz";
                                            }
                                            else
                                            {
                                                CurrentNode = "JyCltcSdFqJsjtz";
                                            }
                                        }
                                    }
                                }
                            }
                            else if (jsshrcjtzfs == 3)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    if (curGc.IsSh())
                                    {
                                        if (isssfq && isshfq)
                                        {
                                            CurrentNode = "YbCltcShFqJgZsCetz";
                                        }
                                        else
                                        {
                                            if (isssfq && !isshfq)
                                            {
                                                CurrentNode = "YbCltcSsFqJgZsCetz";
                                            }
                                            else
                                            {
                                                CurrentNode = "YbCltcSdFqJgZsCetz";
                                            }
                                        }
                                    }
                                }

                                else
                                {
                                    if (curGc.IsSh())
                                    {
                                        if (isssfq && isshfq)
                                        {
                                            CurrentNode = "JyCltcShFqJgZsCetz";
                                        }
                                        else
                                        {
                                            if (isssfq && !isshfq)
                                            {
                                                CurrentNode = "JyCltcSsFqJgZsCetz";
                                            }
                                            else
                                            {
                                                CurrentNode = "JyCltcSdFqJgZsCetz";
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Material non-Sh fq fallback. Value 3 gives a CltcFqJgZsCetz name,
                            // and any other value gives the plain CltcFq name for the chosen
                            // prefix.
                            if (jsshrcjtzfs == 3)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    CurrentNode = "YbCltcFqJgZsCetz";
                                }
                                else
                                {
                                    CurrentNode = "JyCltcFqJgZsCetz";
                                }
                            }
                            else
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    CurrentNode = "YbCltcFq";
                                }
                                else
                                {
                                    CurrentNode = "JyCltcFq";
                                }
                            }
                        }
                    }
                }
                else if ("机械调差".Equals(jsdxmlb))
                {
                    // Machine adjustments use the same structure with Jxtc literals. On the non-fq
                    // path, as with materials, none of the names contain RcjHz.
                    if (!isjsdfq)
                    {
                        if (jsshrcjtzfs == 0)
                        {
                            if ("1".Equals(Jsfs))
                            {
                                if (curGc.IsSh())
                                {
                                    CurrentNode = "YbShJxtcZjxxJgCetz";
                                }
                                else
                                {
                                    CurrentNode = "YbJxtcZjxxJgCetz";
                                }
                            }
                            else
                            {
                                if (curGc.IsSh())
                                {
                                    CurrentNode = "JyShJxtcZjxxJgCetz";
                                }
                                else
                                {
                                    CurrentNode = "JyJxtcZjxxJgCetz";
                                }
                            }
                        }
                        else if (jsshrcjtzfs == 1)
                        {
                            if ("1".Equals(Jsfs))
                            {
                                if (curGc.IsSh())
                                {
                                    CurrentNode = "YbShJxtcJqjtz";
                                }
                                else
                                {
                                    CurrentNode = "YbJxtcJqjtz";
                                }
                            }
                            else
                            {
                                if (curGc.IsSh())
                                {
                                    CurrentNode = "JyShJxtcJqjtz";
                                }
                                else
                                {
                                    CurrentNode = "JyJxtcJqjtz";
                                }
                            }
                        }
                        else if (jsshrcjtzfs == 2)
                        {
                            if ("1".Equals(Jsfs))
                            {
                                if (curGc.IsSh())
                                {
                                    CurrentNode = "YbShJxtcJsjtz";
                                }
                                else
                                {
                                    CurrentNode = "YbJxtcJsjtz";
                                }
                            }
                            else
                            {
                                if (curGc.IsSh())
                                {
                                    CurrentNode = "JyShJxtcJsjtz";
                                }
                                else
                                {
                                    CurrentNode = "JyJxtcJsjtz";
                                }
                            }
                        }
                        else if (jsshrcjtzfs == 3)
                        {
                            if ("1".Equals(Jsfs))
                            {
                                if (curGc.IsSh())
                                {
                                    CurrentNode = "YbShJxtcJgZsCetz";
                                }
                                else
                                {
                                    CurrentNode = "YbJxtcJgZsCetz";
                                }
                            }
                            else
                            {
                                if (curGc.IsSh())
                                {
                                    CurrentNode = "JyShJxtcJgZsCetz";
                                }
                                else
                                {
                                    CurrentNode = "JyJxtcJgZsCetz";
                                }
                            }
                        }
                    }
                    else
                    {
                        // Machine row requests. isqd wins over IsSh here too, and the value picks
                        // one of four JxtcFqRow suffixes.
                        if (isqd)
                        {
                            if (jsshrcjtzfs == 0)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    CurrentNode = "YbJxtcFqRowZjxxJgCetz";
                                }
                                else
                                {
                                    CurrentNode = "JyJxtcFqRowZjxxJgCetz";
                                }
                            }
                            else if (jsshrcjtzfs == 1)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    CurrentNode = "YbJxtcFqRowJqjtz";
                                }
                                else
                                {
                                    CurrentNode = "JyJxtcFqRowJqjtz";
                                }
                            }
                            else if (jsshrcjtzfs == 2)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    CurrentNode = "YbJxtcFqRowJsjtz";
                                }
                                else
                                {
                                    CurrentNode = "JyJxtcFqRowJsjtz";
                                }
                            }
                            else if (jsshrcjtzfs == 3)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    CurrentNode = "YbJxtcFqRowJgZsCetz";
                                }
                                else
                                {
                                    CurrentNode = "JyJxtcFqRowJgZsCetz";
                                }
                            }
                        }
                        else if (curGc.IsSh())
                        {
                            // Machine Sh fq path. The Sh, Ss and Sd choice follows the same flag
                            // rule as labour and materials.
                            if (jsshrcjtzfs == 0)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    if (curGc.IsSh())
                                    {
                                        if (isssfq && isshfq)
                                        {
                                            CurrentNode = "YbJxtcShFqZjxxJgCetz";
                                        }
                                        else
                                        {
                                            if (isssfq && !isshfq)
                                            {
                                                CurrentNode = "YbJxtcSsFqZjxxJgCetz";
                                            }
                                            else
                                            {
                                                CurrentNode = "YbJxtcSdFqZjxxJgCetz";
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    if (curGc.IsSh())
                                    {
                                        if (isssfq && isshfq)
                                        {
                                            CurrentNode = "JyJxtcShFqZjxxJgCetz";
                                        }
                                        else
                                        {
                                            if (isssfq && !isshfq)
                                            {
                                                CurrentNode = "JyJxtcSsFqZjxxJgCetz";
                                            }
                                            else
                                            {
                                                CurrentNode = "JyJxtcSdFqZjxxJgCetz";
                                            }
                                        }
                                    }
                                }
                            }
                            else if (jsshrcjtzfs == 1)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    if (curGc.IsSh())
                                    {
                                        if (isssfq && isshfq)
                                        {
                                            CurrentNode = "YbJxtcShFqJqjtz";
                                        }
                                        else
                                        {
                                            if (isssfq && !isshfq)
                                            {
                                                CurrentNode = "YbJxtcSsFqJqjtz";
                                            }
                                            else
                                            {
                                                CurrentNode = "YbJxtcSdFqJqjtz";
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    if (curGc.IsSh())
                                    {
                                        if (isssfq && isshfq)
                                        {
                                            CurrentNode = "JyJxtcShFqJqjtz";
                                        }
                                        else
                                        {
                                            if (isssfq && !isshfq)
                                            {
                                                CurrentNode = "JyJxtcSsFqJqjtz";
                                            }
                                            else
                                            {
                                                CurrentNode = "JyJxtcSdFqJqjtz";
                                            }
                                        }
                                    }
                                }
                            }
                            else if (jsshrcjtzfs == 2)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    if (curGc.IsSh())
                                    {
                                        if (isssfq && isshfq)
                                        {
                                            // Worked case: value 2, Jsfs "1", and isssfq and
                                            // isshfq both true give YbJxtcShFqJsjtz.
                                            CurrentNode = "YbJxtcShFqJsjtz";
                                        }
                                        else
                                        {
                                            if (isssfq && !isshfq)
                                            {
                                                CurrentNode = "YbJxtcSsFqJsjtz";
                                            }
                                            else
                                            {
                                                CurrentNode = "YbJxtcSdFqJsjtz";
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    if (curGc.IsSh())
                                    {
                                        if (isssfq && isshfq)
                                        {
                                            CurrentNode = "JyJxtcShFqJsjtz";
                                        }
                                        else
                                        {
                                            if (isssfq && !isshfq)
                                            {
                                                CurrentNode = "JyJxtcSsFqJsjtz";
                                            }
                                            else
                                            {
                                                CurrentNode = "JyJxtcSdFqJsjtz";
                                            }
                                        }
                                    }
                                }
                            }
                            else if (jsshrcjtzfs == 3)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    if (curGc.IsSh())
                                    {
                                        if (isssfq && isshfq)
                                        {
                                            CurrentNode = "YbJxtcShFqJgZsCetz";
                                        }
                                        else
                                        {
                                            if (isssfq && !isshfq)
                                            {
                                                CurrentNode = "YbJxtcSsFqJgZsCetz";
                                            }
                                            else
                                            {
                                                CurrentNode = "YbJxtcSdFqJgZsCetz";
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    if (curGc.IsSh())
                                    {
                                        if (isssfq && isshfq)
                                        {
                                            CurrentNode = "JyJxtcShFqJgZsCetz";
                                        }
                                        else
                                        {
                                            if (isssfq && !isshfq)
                                            {
                                                CurrentNode = "JyJxtcSsFqJgZsCetz";
                                            }
                                            else
                                            {
                                                CurrentNode = "JyJxtcSdFqJgZsCetz";
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Machine non-Sh fq fallback. Value 3 gives JxtcFqJgZsCetz, and every
                            // other value, out-of-range ones included, gives JxtcFq.
                            if (jsshrcjtzfs == 3)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    CurrentNode = "YbJxtcFqJgZsCetz";
                                }
                                else
                                {
                                    CurrentNode = "JyJxtcFqJgZsCetz";
                                }
                            }
                            else
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    CurrentNode = "YbJxtcFq";
                                }
                                else
                                {
                                    CurrentNode = "JyJxtcFq";
                                }
                            }
                        }
                    }
                }
                else if ("暂估材料调差".Equals(jsdxmlb))
                {
                    // This category on RcjHz never consults the adjustment value. It branches only
                    // on isjsdfq, isqd, Jsfs, IsSh and the two fq flags.
                    if (!isjsdfq)
                    {
                        if ("1".Equals(Jsfs))
                        {
                            if (curGc.IsSh())
                            {
                                CurrentNode = "YbShZgcltc";
                            }
                            else
                            {
                                CurrentNode = "YbZgcltc";
                            }
                        }
                        else
                        {
                            if (curGc.IsSh())
                            {
                                CurrentNode = "JyShZgcltc";
                            }
                            else
                            {
                                CurrentNode = "JyZgcltc";
                            }
                        }
                    }
                    else
                    {
                        // With fq set, isqd picks the ZgcltcFqRow names. These have no Sh marker,
                        // so IsSh is not called on this path.
                        if (isqd)
                        {
                            if ("1".Equals(Jsfs))
                            {
                                CurrentNode = "YbZgcltcFqRow";
                            }
                            else
                            {
                                CurrentNode = "JyZgcltcFqRow";
                            }
                        }
                        else
                        {
                            // Unlike the adjustment categories, the IsSh test here sits inside the
                            // Jsfs test, and the non-Sh case gets its literal inside the same
                            // branch rather than in a separate fallback.
                            if ("1".Equals(Jsfs))
                            {
                                if (curGc.IsSh())
                                {
                                    if (isssfq && isshfq)
                                    {
                                        CurrentNode = "YbShZgcltcFq";
                                    }
                                    else
                                    {
                                        if (isssfq && !isshfq)
                                        {
                                            CurrentNode = "YbSsZgcltcFq";
                                        }
                                        else
                                        {
                                            // Reached with isssfq false. If IsSh reported the same
                                            // value when the flags were combined, isshfq is true
                                            // here.
                                            CurrentNode = "YbSdZgcltcFq";
                                        }
                                    }
                                }
                                else
                                {
                                    // Worked case: IsSh false, IsJsfq true, isqd false and Jsfs
                                    // "1" give YbZgcltcFq.
                                    CurrentNode = "YbZgcltcFq";
                                }
                            }
                            else
                            {
                                if (curGc.IsSh())
                                {
                                    if (isssfq && isshfq)
                                    {
                                        CurrentNode = "JyShZgcltcFq";
                                    }
                                    else
                                    {
                                        if (isssfq && !isshfq)
                                        {
                                            CurrentNode = "JySsZgcltcFq";
                                        }
                                        else
                                        {
                                            CurrentNode = "JySdZgcltcFq";
                                        }
                                    }
                                }
                                else
                                {
                                    CurrentNode = "JyZgcltcFq";
                                }
                            }
                        }
                    }
                }
                else if ("送审".Equals(jsdxmlb))
                {
                    // 送审 is handled only for row requests. When isqd is false, or bm is none of
                    // the four codes below, the name stays RcjHz. This category does not look at
                    // IsSh, isjsdfq or the fq flags, and every name it yields contains both Ss and
                    // FqRow.
                    if (isqd)
                    {
                        // For strings, == is an ordinal, case-sensitive comparison, so bm must
                        // match the code exactly. Each of the three adjustment codes then switches
                        // on the value that RcjTzfs returned for that same bm.
                        if ("SSRGTC" == bm)
                        {
                            if (jsshrcjtzfs == 0)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    // Worked case: bm SSRGTC, RcjTzfs gives "0", Jsfs "1" and isqd
                                    // true, giving YbRgtcSsFqRowZjxxJgCetz.
                                    CurrentNode = "YbRgtcSsFqRowZjxxJgCetz";
                                }
                                else
                                {
                                    CurrentNode = "JyRgtcSsFqRowZjxxJgCetz";
                                }
                            }
                            else if (jsshrcjtzfs == 1)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    CurrentNode = "YbRgtcSsFqRowJqjtz";
                                }
                                else
                                {
                                    CurrentNode = "JyRgtcSsFqRowJqjtz";
                                }
                            }
                            else if (jsshrcjtzfs == 2)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    CurrentNode = "YbRgtcSsFqRowJsjtz";
                                }
                                else
                                {
                                    CurrentNode = "JyRgtcSsFqRowJsjtz";
                                }
                            }
                            else if (jsshrcjtzfs == 3)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    CurrentNode = "YbRgtcSsFqRowJgZsCetz";
                                }
                                else
                                {
                                    CurrentNode = "JyRgtcSsFqRowJgZsCetz";
                                }
                            }
                        }
                        else if ("SSCLTC" == bm)
                        {

                            // SSCLTC follows SSRGTC with Cltc literals. A value outside 0 to 3
                            // leaves RcjHz.
                            if (jsshrcjtzfs == 0)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    CurrentNode = "YbCltcSsFqRowZjxxJgCetz";
                                }
                                else
                                {
                                    CurrentNode = "JyCltcSsFqRowZjxxJgCetz";
                                }
                            }
                            else if (jsshrcjtzfs == 1)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    CurrentNode = "YbCltcSsFqRowJqjtz";
                                }
                                else
                                {
                                    CurrentNode = "JyCltcSsFqRowJqjtz";
                                }
                            }
                            else if (jsshrcjtzfs == 2)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    CurrentNode = "YbCltcSsFqRowJsjtz";
                                }
                                else
                                {
                                    CurrentNode = "JyCltcSsFqRowJsjtz";
                                }
                            }
                            else if (jsshrcjtzfs == 3)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    CurrentNode = "YbCltcSsFqRowJgZsCetz";
                                }
                                else
                                {
                                    CurrentNode = "JyCltcSsFqRowJgZsCetz";
                                }
                            }
                        }
                        else if ("SSJXTC" == bm)
                        {

                            // SSJXTC follows the same pattern with Jxtc literals.
                            if (jsshrcjtzfs == 0)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    CurrentNode = "YbJxtcSsFqRowZjxxJgCetz";
                                }
                                else
                                {
                                    CurrentNode = "JyJxtcSsFqRowZjxxJgCetz";
                                }
                            }
                            else if (jsshrcjtzfs == 1)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    CurrentNode = "YbJxtcSsFqRowJqjtz";
                                }
                                else
                                {
                                    CurrentNode = "JyJxtcSsFqRowJqjtz";
                                }
                            }
                            else if (jsshrcjtzfs == 2)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    CurrentNode = "YbJxtcSsFqRowJsjtz";
                                }
                                else
                                {
                                    CurrentNode = "JyJxtcSsFqRowJsjtz";
                                }
                            }
                            else if (jsshrcjtzfs == 3)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    CurrentNode = "YbJxtcSsFqRowJgZsCetz";
                                }
                                else
                                {
                                    CurrentNode = "JyJxtcSsFqRowJgZsCetz";
                                }
                            }
                        }
                        else if ("SSZGCLTC" == bm)
                        {
                            // SSZGCLTC ignores the adjustment value and chooses only by Jsfs.
                            if ("1".Equals(Jsfs))
                            {
                                CurrentNode = "YbSsZgcltcFqRow";
                            }
                            else
                            {
                                CurrentNode = "JySsZgcltcFqRow";
                            }
                        }

                    }
                }
                else if ("审定".Equals(jsdxmlb))
                {
                    // 审定 follows 送审 with SH codes in bm and Sd in the names. Again, only an isqd
                    // of true changes the name, and IsSh is not consulted.
                    if (isqd)
                    {
                        if ("SHRGTC" == bm)
                        {
                            if (jsshrcjtzfs == 0)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    CurrentNode = "YbRgtcSdFqRowZjxxJgCetz";
                                }
                                else
                                {
                                    CurrentNode = "JyRgtcSdFqRowZjxxJgCetz";
                                }
                            }
                            else if (jsshrcjtzfs == 1)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    CurrentNode = "YbRgtcSdFqRowJqjtz";
                                }
                                else
                                {
                                    CurrentNode = "JyRgtcSdFqRowJqjtz";
                                }
                            }
                            else if (jsshrcjtzfs == 2)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    // Worked case: bm SHRGTC, value 2 and Jsfs "1" give
                                    // YbRgtcSdFqRowJsjtz.
                                    CurrentNode = "YbRgtcSdFqRowJsjtz";
                                }
                                else
                                {
                                    CurrentNode = "JyRgtcSdFqRowJsjtz";
                                }
                            }
                            else if (jsshrcjtzfs == 3)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    CurrentNode = "YbRgtcSdFqRowJgZsCetz";
                                }
                                else
                                {
                                    CurrentNode = "JyRgtcSdFqRowJgZsCetz";
                                }
                            }
                        }
                        else if ("SHCLTC" == bm)
                        {
                            if (jsshrcjtzfs == 0)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    CurrentNode = "YbCltcSdFqRowZjxxJgCetz";
                                }
                                else
                                {
                                    CurrentNode = "JyCltcSdFqRowZjxxJgCetz";
                                }
                            }
                            else if (jsshrcjtzfs == 1)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    CurrentNode = "YbCltcSdFqRowJqjtz";
                                }
                                else
                                {
                                    CurrentNode = "JyCltcSdFqRowJqjtz";
                                }
                            }
                            else if (jsshrcjtzfs == 2)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    CurrentNode = "YbCltcSdFqRowJsjtz";
                                }
                                else
                                {
                                    CurrentNode = "JyCltcSdFqRowJsjtz";
                                }
                            }
                            else if (jsshrcjtzfs == 3)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    CurrentNode = "YbCltcSdFqRowJgZsCetz";
                                }
                                else
                                {
                                    CurrentNode = "JyCltcSdFqRowJgZsCetz";
                                }
                            }
                        }
                        else if ("SHJXTC" == bm)
                        {
                            if (jsshrcjtzfs == 0)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    CurrentNode = "YbJxtcSdFqRowZjxxJgCetz";
                                }
                                else
                                {
                                    CurrentNode = "JyJxtcSdFqRowZjxxJgCetz";
                                }
                            }
                            else if (jsshrcjtzfs == 1)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    CurrentNode = "YbJxtcSdFqRowJqjtz";
                                }
                                else
                                {
                                    CurrentNode = "JyJxtcSdFqRowJqjtz";
                                }
                            }
                            else if (jsshrcjtzfs == 2)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    CurrentNode = "YbJxtcSdFqRowJsjtz";
                                }
                                else
                                {
                                    CurrentNode = "JyJxtcSdFqRowJsjtz";
                                }
                            }
                            else if (jsshrcjtzfs == 3)
                            {
                                if ("1".Equals(Jsfs))
                                {
                                    CurrentNode = "YbJxtcSdFqRowJgZsCetz";
                                }
                                else
                                {
                                    CurrentNode = "JyJxtcSdFqRowJgZsCetz";
                                }
                            }
                        }
                        else if ("SHZGCLTC" == bm)
                        {
                            // SHZGCLTC, like its 送审 counterpart, picks only by Jsfs.
                            if ("1".Equals(Jsfs))
                            {
                                CurrentNode = "YbSdZgcltcFqRow";
                            }
                            else
                            {
                                CurrentNode = "JySdZgcltcFqRow";
                            }
                        }
                    }
                }

            }
            else
            {
                //合同汇总
                if ((new string[] { "JsHtwRcjHz", "JsHtwXmRcj" }).Contains(CurrentNode))
                {
                    // Every name not matched by the earlier branches arrives here. The Htw groups
                    // apply only when IsHt is false or Lb equals 1. With IsHt true and any other
                    // Lb, the name passes this part untouched.
                    if (!(curGc.IsHt()) || curGc.Lb == 1)
                    {
                        if ("1".Equals(Jsfs))
                        {
                            CurrentNode = "HtwYbRcj";
                        }
                    }
                }
                // The second test of a pair can only fire when the first did not. Once CurrentNode
                // has become HtwYbRcj it is no longer in the array, so the two blocks of a pair
                // never both rewrite it. Worked case: JsHtwXmRcj with IsHt false and Jsfs "0"
                // skips the first block and becomes HtwJyRcj here.
                if ((new string[] { "JsHtwRcjHz", "JsHtwXmRcj" }).Contains(CurrentNode))
                {
                    if (!(curGc.IsHt()) || curGc.Lb == 1)
                    {
                        if (!"1".Equals(Jsfs))
                        {
                            CurrentNode = "HtwJyRcj";
                        }
                    }
                }
                // The Jc pair, with the same rule. Its outputs, HtwYbJc and HtwJyJc, match none of
                // the later arrays, so a name is rewritten at most once in this sequence.
                if ((new string[] { "JsHtwRcjHzJc", "JsHtwXmRcjJc" }).Contains(CurrentNode))
                {
                    if (!(curGc.IsHt()) || curGc.Lb == 1)
                    {
                        if ("1".Equals(Jsfs))
                        {
                            CurrentNode = "HtwYbJc";
                        }
                    }
                }
                if ((new string[] { "JsHtwRcjHzJc", "JsHtwXmRcjJc" }).Contains(CurrentNode))
                {
                    if (!(curGc.IsHt()) || curGc.Lb == 1)
                    {
                        if (!"1".Equals(Jsfs))
                        {
                            CurrentNode = "HtwJyJc";
                        }
                    }
                }
                // Sh pair. IsSh is not checked here; only the incoming name and the IsHt or Lb
                // test decide, giving HtwShYbRcj or HtwShJyRcj.
                if ((new string[] { "ShHtwRcjHz", "ShHtwXmRcj" }).Contains(CurrentNode))
                {
                    if (!(curGc.IsHt()) || curGc.Lb == 1)
                    {
                        if ("1".Equals(Jsfs))
                        {
                            CurrentNode = "HtwShYbRcj";
                        }
                    }
                }
                if ((new string[] { "ShHtwRcjHz", "ShHtwXmRcj" }).Contains(CurrentNode))
                {
                    if (!(curGc.IsHt()) || curGc.Lb == 1)
                    {
                        if (!"1".Equals(Jsfs))
                        {
                            CurrentNode = "HtwShJyRcj";
                        }
                    }
                }
                // Last pair. When IsHt is true and Lb is not 1, ShHtwRcjHzJc comes back unchanged.
                if ((new string[] { "ShHtwRcjHzJc", "ShHtwXmRcjJc" }).Contains(CurrentNode))
                {
                    if (!(curGc.IsHt()) || curGc.Lb == 1)
                    {
                        if ("1".Equals(Jsfs))
                        {
                            CurrentNode = "HtwShYbJc";
                        }
                    }
                }
                if ((new string[] { "ShHtwRcjHzJc", "ShHtwXmRcjJc" }).Contains(CurrentNode))
                {
                    if (!(curGc.IsHt()) || curGc.Lb == 1)
                    {
                        if (!"1".Equals(Jsfs))
                        {
                            CurrentNode = "HtwShJyJc";
                        }
                    }
                }
                //独立费审核中的子节点列表
                if ("Zjxx".Equals(CurrentNode) && curGc.IsSh())
                {
                    // None of the Htw names produced above match the three tests below, so a name
                    // is never mapped twice in this block. Zjxx is an exact match and is tested
                    // first; IsSh is called only when the name is Zjxx.
                    CurrentNode = "ShZjxx";
                }
                //单位汇总
                else if (CurrentNode?.Contains("Dwhz") == true && curGc.IsSh())
                {
                    // Dwhz is a substring test, ordinal and case-sensitive. When IsSh is true, any
                    // name containing it collapses to one of two names by IsHt, HtnDwhz and
                    // HtwDwhz themselves included. Worked case: HtwDwhz with IsSh and IsHt both
                    // true becomes HtnDwhz. The ?. operator makes a null name compare as not true
                    // instead of throwing.
                    if (curGc.IsHt())
                    {
                        CurrentNode = "HtnDwhz";
                    }
                    else
                    {
                        CurrentNode = "HtwDwhz";
                    }
                }
                //其他项目子节点列表
                else if (CurrentNode?.Contains("Qtxm") == true && curGc.IsSh())
                {
                    // Tested only when the Dwhz test failed, so a name containing both substrings,
                    // such as DwhzQtxm, takes the Dwhz mapping.
                    if (curGc.IsHt())
                    {
                        CurrentNode = "ShHtnQtxm";
                    }
                    else
                    {
                        CurrentNode = "ShHtwQtxm";
                    }
                }
            }
            // The single exit after the null guard. Any unmatched path returns CurrentNode as
            // given. A null CurrentNode comes back null, because the Equals and array tests return
            // false for it and ?. skips the substring tests.
            return CurrentNode;
        }
        #endregion

    }
}
