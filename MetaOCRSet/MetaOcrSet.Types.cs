/*
 * Declares the form's nested enums, constants and delegate signatures. Also declares a settings
 * class that turns text-region and character-group values into a semicolon-separated rule string
 * and back, a plain rectangle holder, and generated bitmap resource accessors. GetCurrentRule
 * reads the settings properties to build items such as "TXS10" or "BGT11": shared values use
 * three-letter keys, and per-group values use four-letter keys ending in the group digit 1 to 3.
 * SetValueByRule splits such a string on ';', dispatches each item on its first three and then
 * four characters, and overwrites only the properties whose keys appear.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using MetaOCRSet.Properties;
using DevComponents.DotNetBar;
using  DevComponents.DotNetBar.Controls;

namespace  MetaOCRSet
{
    public partial class MetaOcrSet : Form
    {
        /// <summary>
        /// Mouse actions on the selection rectangle. The eight edge and corner handles and Rotate
        /// have the same numbers as AnchorEnum (LeftTop = 1 through Rotate = 9), so casting a
        /// handle from one enum to the other keeps its meaning. Move = 10 has no AnchorEnum
        /// counterpart.
        /// </summary>
        public enum MouseOperation
        {
            /// <summary>
            /// Zero means no operation, which is also the default value of an unassigned field of
            /// this enum type.
            /// </summary>
            None = 0,

            /// <summary>
            /// Numbering starts explicitly at 1 and each following member counts up by one, giving
            /// Top = 2, RightTop = 3 and so on up to Move = 10.
            /// </summary>
            LeftTop = 1,
            Top,
            RightTop,
            Right,
            RightBottom,
            Bottom,
            LeftBottom,
            Left,
            Rotate,
            Move
        }

        /// <summary>
        /// Handle positions around a rectangle, numbered clockwise from the top-left corner:
        /// LeftTop = 1, Top = 2, RightTop = 3, Right = 4, RightBottom = 5, Bottom = 6, LeftBottom =
        /// 7, Left = 8, then Rotate = 9.
        /// </summary>
        public enum AnchorEnum
        {
            /// <summary>
            /// None = 0 lets a zero or default value mean that no handle is selected.
            /// </summary>
            None = 0,
            LeftTop,
            Top,
            RightTop,
            Right,
            RightBottom,
            Bottom,
            LeftBottom,
            Left,
            Rotate
        }

        /// <summary>
        /// The handles of AnchorEnum as int constants, for the loops and switches over the handle
        /// regions. Declared here, the name hides the form's own Anchor property in this class.
        /// </summary>
        private new static class Anchor
        {
            /// <summary>
            /// Each constant is a compile-time cast of the matching AnchorEnum member, so it can
            /// serve as a case label in a switch over an int and follows the enum if its numbers
            /// change.
            /// </summary>
            public const int LeftTop = (int)AnchorEnum.LeftTop, Top = (int)AnchorEnum.Top, RightTop = (int)AnchorEnum.RightTop,
                Right = (int)AnchorEnum.Right, RightBottom = (int)AnchorEnum.RightBottom, Bottom = (int)AnchorEnum.Bottom,
                LeftBottom = (int)AnchorEnum.LeftBottom, Left = (int)AnchorEnum.Left, Rotate = (int)AnchorEnum.Rotate;
        }

        /// <summary>
        /// Private mode values none = 0, rectangle = 1 and rotaRectangle = 2; the trailing comma
        /// after the last member is legal and adds no member.
        /// </summary>
        private enum RectMode
        {
            none = 0,
            rectangle,
            rotaRectangle,
            
        }

        /// <summary>
        /// The out parameter obliges every implementation to assign image on every return path,
        /// including when it returns false, so the compiler treats image as assigned after any
        /// call.
        /// </summary>
        public delegate bool ImageGetDelegate(out Bitmap image,  int type);

        /// <summary>
        /// 输入日志信息
        /// </summary>
        /// <param name="text"></param>
        public delegate void LogInfoDelegate(string text,  int type);

        /// <summary>
        /// Takes the message text and a caption and returns nothing, so callers get no indication
        /// of how the message was dismissed.
        /// </summary>
        public delegate void ShowMsgBoxDelegate(string text,string caption);

        /// <summary>
        /// Handler signature that receives a command name and a value, both as strings.
        /// </summary>
        public delegate void DValueChangedHandel(string cmd,string value);

        /// <summary>
        /// 调试
        /// </summary>
        public delegate void DebugDelegate(int type);

        /// <summary>
        /// Takes a stream and a command string and returns a bitmap; the return type is fully
        /// qualified although System.Drawing is also imported above.
        /// </summary>
        public delegate System.Drawing.Bitmap BarcodeGetDelegate(Stream sr, string cmd);


        /// <summary>
        /// answer is passed by ref, so a caller must assign it before the call and reads whatever
        /// the implementation leaves in it afterwards, alongside the bool result.
        /// </summary>
        public delegate bool SendAndReceiveDelegate(string cmd, string value, string commendTypes, ref string answer);

    }

    #region 2DDataAnalyse

    /// <summary>
    /// 二维码结果
    /// </summary>
    class MetaOcrSetData
    {
        /// <summary>
        /// 结果分隔符
        /// </summary>
        private const string Splite = ";";

        #region 属性字段

        #region  公用
        /// <summary>
        /// 最大行数
        /// </summary>
        public int RowsCount { get; set; } = 1;

        /// <summary>
        /// 定位算法类型
        /// </summary>
        public int LocType { get; set; } = -1;

        /// <summary>
        /// 文字区域起始左上角横坐标
        /// </summary>
        public int StartX { get; set; } = -1;

        /// <summary>
        /// 文字区域起始左上角纵坐标
        /// </summary>
        public int StartY { get; set; } = -1;
        /// <summary>
        /// 文字区域结尾右下角横坐标
        /// </summary>
        public int EndX { get; set; } = -1;
        /// <summary>
        /// 文字区域结尾右下角纵坐标
        /// </summary>
        public int EndY { get; set; } = -1;
        /// <summary>
        /// 文字区以基础特征区偏移横坐标
        /// </summary>
        public int OffsetX { get; set; } = -1;

        /// <summary>
        /// 文字区以基础特征区偏移纵坐标
        /// </summary>
        public int OffsetY { get; set; } = -1;

        /// <summary>
        /// 文字以基础特征区偏移坐标的旋转角度
        /// </summary>
        public int OffsetAngle { get; set; }


        #endregion

        #region 一类字符
        /// <summary>
        /// 字符白底或黑底
        /// </summary>
        public int BackgroundType1 { get; set; } = 1;
        
        /// <summary>
        /// 字符是否反向
        /// </summary>
        public bool IsEnableRowAngle1 { get; set; }

        /// <summary>
        /// 字符反向的最小角度
        /// </summary>
        public int MinRowAngle1 { get; set; }

        /// <summary>
        /// 字符反向的最大角度
        /// </summary>
        public int MaxRowAngle1 { get; set; }

        /// <summary>
        /// 字符的数量
        /// </summary>
        public int CharsCount1 { get; set; }

        /// <summary>
        /// 单独识别时的下标
        /// </summary>
        public int IndexORI1 { get; set; }

        /// <summary>
        /// 字符的最小行高
        /// </summary>
        public int RowMinHeight1 { get; set; }

        /// <summary>
        /// 字符的最大行高
        /// </summary>
        public int RowMaxHeight1 { get; set; }

        /// <summary>
        /// 字符与字符之间的最小间距
        /// </summary>
        public int CharsMinCgap1 { get; set; }

        /// <summary>
        /// 字符与字符之间的最大间距
        /// </summary>
        public int CharsMaxCgap1 { get; set; }

        /// <summary>
        /// 识别库
        /// </summary>
        public List<string> CharsSelectList1 { get; set; } = new List<string>();
        #endregion

        #region 二类字符
        /// <summary>
        /// 字符白底或黑底
        /// </summary>
        public int BackgroundType2 { get; set; } = 1;

        /// <summary>
        /// 是否反向
        /// </summary>
        public bool IsEnableRowAngle2 { get; set; }

        /// <summary>
        /// 字符反向的最小角度
        /// </summary>
        public int MinRowAngle2 { get; set; }

        /// <summary>
        /// 字符反向的最大角度
        /// </summary>
        public int MaxRowAngle2 { get; set; }

        /// <summary>
        /// 字符的数量
        /// </summary>
        public int CharsCount2 { get; set; }

        /// <summary>
        /// 单独识别时的下标
        /// </summary>
        public int IndexORI2 { get; set; }


        /// <summary>
        /// 字符的最小行高
        /// </summary>
        public int RowMinHeight2 { get; set; }

        /// <summary>
        /// 字符的最大行高
        /// </summary>
        public int RowMaxHeight2 { get; set; }

        /// <summary>
        /// 字符与字符之间的最小间距
        /// </summary>
        public int CharsMinCgap2 { get; set; }

        /// <summary>
        /// 字符与字符之间的最大间距
        /// </summary>
        public int CharsMaxCgap2 { get; set; }
        /// <summary>
        /// 识别库
        /// </summary>
        public List<string> CharsSelectList2 { get; set; } = new List<string>();
        #endregion

        #region 三类字符
        /// <summary>
        /// 字符白底或黑底
        /// </summary>
        public int BackgroundType3 { get; set; } = 1;

        /// <summary>
        /// 是否反向
        /// </summary>
        public bool IsEnableRowAngle3 { get; set; }

        /// <summary>
        /// 字符反向的最小角度
        /// </summary>
        public int MinRowAngle3 { get; set; }

        /// <summary>
        /// 字符反向的最大角度
        /// </summary>
        public int MaxRowAngle3 { get; set; }

        /// <summary>
        /// 字符的数量
        /// </summary>
        public int CharsCount3 { get; set; }

        /// <summary>
        /// 单独识别时的下标
        /// </summary>
        public int IndexORI3 { get; set; }


        /// <summary>
        /// 字符的最小行高
        /// </summary>
        public int RowMinHeight3 { get; set; }

        /// <summary>
        /// 字符的最大行高
        /// </summary>
        public int RowMaxHeight3 { get; set; }

        /// <summary>
        /// 字符与字符之间的最小间距
        /// </summary>
        public int CharsMinCgap3 { get; set; }

        /// <summary>
        /// 字符与字符之间的最大间距
        /// </summary>
        public int CharsMaxCgap3 { get; set; }

        /// <summary>
        /// 识别库
        /// </summary>
        public List<string> CharsSelectList3 { get; set; } = new List<string>();
        #endregion

        #endregion

        #region 构造解析方法
        /// <summary>
        /// Sets RowsCount to 1, the value its property initializer already gives, so a default
        /// instance describes one character group.
        /// </summary>
        public MetaOcrSetData()
        {
            RowsCount = 1;
        }

        /// <summary>
        /// linesCount decides how many group blocks GetCurrentRule writes without isShowAll: 1
        /// gives group 1, 2 adds group 2, 3 or more gives all three, and 0 or less gives none. It
        /// is stored as given, with no range check.
        /// </summary>
        public MetaOcrSetData(int linesCount)
        {
            RowsCount = linesCount;
        }
 
        #endregion


        /// <summary>
        /// 获取当前指令规则
        /// </summary>
        /// <returns></returns>
        public string GetCurrentRule()
        {
            // Passes isShowAll as false, so only values that pass their own set-value checks are
            // written. A fresh instance yields "TRC*1;BGT11": RowsCount 1 gives the first item,
            // and BackgroundType1's default of 1 gives the second.
            return GetCurrentRule(false);

        }
        
        /// <summary>
        /// 是否选中文字区域
        /// </summary>
        /// <returns></returns>
        public bool IsSelectArea()
        {
            // StartX and StartY may be 0 but EndX and EndY must be positive. Because all four
            // start at -1, a fresh instance reports no area. GetCurrentRule uses the same test to
            // decide whether to write TXS, TXE, TYS and TYE.
            if ( StartX >= 0  &&  StartY  >= 0  && EndX  > 0 &&  EndY > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 是否选中偏移区
        /// </summary>
        /// <returns></returns>
        public bool IsSelectOffset()
        {
            // Offsets count only when LocType is 2. With any other LocType this returns false even
            // if both offsets are set. OffsetAngle is not checked. The condition matches the one
            // under which GetCurrentRule writes TOS, TOY and TOA.
            if (  LocType == 2  && OffsetX >= 0 && OffsetY >= 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 获取当前指令规则
        /// </summary>
        /// <returns></returns>
        public string GetCurrentRule(bool isShowAll)
        {
           // Items are appended in a fixed order: row count, LocType, area, offset, then groups 1
           // to 3, each followed by the separator. For RowsCount 1, LocType 2, StartX 10, StartY
           // 20, EndX 100, EndY 60, OffsetX 5, OffsetY 6 and otherwise defaults, the result is
           // "TRC*1;LTP2;TXS10;TXE100;TYS20;TYE60;TOS5;TOY6;TOA0;BGT11".
           StringBuilder retCode= new StringBuilder();

            //行数
           retCode.Append(string.Format("TRC*{0}{1}", RowsCount,Splite));

         

            //非通用 
            if (LocType >= 0)
            {

                // Written only when LocType is 0 or more. With the -1 default the item is left
                // out, and SetValueByRule then keeps whatever LocType the reading instance already
                // had.
                retCode.Append(string.Format("LTP{0}{1}", LocType, Splite));
            }
             
            //区域
            if (isShowAll || (StartX >= 0 && StartY >= 0 && EndX > 0 && EndY > 0))
            {

                // With isShowAll the area is written even when unset, giving items like "TXS-1".
                // The order is start X, end X, start Y, end Y; SetValueByRule matches by key, so
                // it does not depend on this order.
                retCode.Append(string.Format("TXS{0}{1}TXE{2}{3}TYS{4}{5}TYE{6}{7}", StartX, Splite, EndX, Splite, StartY, Splite, EndY, Splite));
            }

            //偏移
            if (  isShowAll ||  LocType == 2 )
            {
                // Without isShowAll the offset items need LocType 2 and non-negative OffsetX and
                // OffsetY. OffsetAngle is written with them whatever its value. The key written
                // for OffsetX is TOS, while SetValueByRule also accepts TOX for it.
                if ( isShowAll || (OffsetX >= 0 && OffsetY >= 0))
                {
                    retCode.Append(string.Format("TOS{0}{1}TOY{2}{3}TOA{4}{5}", OffsetX, Splite, OffsetY,Splite,OffsetAngle, Splite));
                }
                
            }

            //内容组
            if ( isShowAll || RowsCount >= 1)
            {
                #region 组1
                // The angle pair is written only when enabled, even with isShowAll, and both
                // bounds always go out together as ANI1 and ANA1.
                if (IsEnableRowAngle1)
                {
                    retCode.Append(string.Format("ANI1{0}{1}ANA1{2}{3}", MinRowAngle1, Splite, MaxRowAngle1, Splite));
                }

                // Unlike groups 2 and 3, group 1 does not force its items with isShowAll.
                // CharsCount1, IndexORI1, the height pair and the gap pair each appear only when
                // their own test passes.
                if (CharsCount1 > 0)
                {
                    retCode.Append(string.Format("CHC1{0}{1}", CharsCount1, Splite));
                }

                if (IndexORI1 > 0)
                {
                    retCode.Append(string.Format("INO1{0}{1}", IndexORI1, Splite));
                }
            
                if (BackgroundType1 >= 0)
                {
                    // BackgroundType1 starts at 1, so BGT1 is written by default. The group digit
                    // and the value run together, e.g. value 1 gives "BGT11". This is why
                    // SetValueByRule strips exactly four characters from group keys before
                    // parsing.
                    retCode.Append(string.Format("BGT1{0}{1}", BackgroundType1, Splite));
                }

                // Both height bounds must be positive for the pair to be written; if only one is
                // set, neither appears in the rule.
                if (RowMinHeight1 > 0 && RowMaxHeight1 > 0)
                {
                    retCode.Append(string.Format("HEI1{0}{1}HEA1{2}{3}", RowMinHeight1, Splite, RowMaxHeight1, Splite));
                }

                if (CharsMinCgap1 > 0 && CharsMaxCgap1 > 0)
                {
                    retCode.Append(string.Format("CGI1{0}{1}CGA1{2}{3}", CharsMinCgap1, Splite, CharsMaxCgap1, Splite));
                }

                // The list is written only when it has entries, whatever isShowAll is, so an empty
                // list produces no CDS1 item.
                if (CharsSelectList1.Count > 0)
                {
                    // Entries are joined with commas, and the comma after the last one is removed
                    // before the separator is added. For example, entries "A" and "B" give
                    // "CDS1A,B;".
                    retCode.Append("CDS1");
                    foreach (string item in CharsSelectList1)
                    {
                        // SetValueByRule splits on ';' first and then on ',', so an entry is read
                        // back as written only if it contains neither character.
                        retCode.Append(item+",");
                    }
                    // Removes the comma after the final entry; the Count > 0 test above ensures
                    // there is one to remove.
                    retCode.Remove(retCode.Length - 1, 1);

                    retCode.Append(";");
                }
                #endregion
            }

            // Group 2 is written when RowsCount is 2 or more, or with isShowAll. In the isShowAll
            // case CHC2, INO2, BGT2, HEI2/HEA2 and CGI2/CGA2 are all forced out, even when zero.
            if ( isShowAll || RowsCount >= 2)
            {
                #region 组2
                if ( IsEnableRowAngle2)
                {
                    retCode.Append(string.Format("ANI2{0}{1}ANA2{2}{3}", MinRowAngle2, Splite, MaxRowAngle2, Splite));
                }

                if (isShowAll || CharsCount2 > 0)
                {
                    retCode.Append(string.Format("CHC2{0}{1}", CharsCount2, Splite));
                }
                if (isShowAll || IndexORI2 > 0)
                {
                    retCode.Append(string.Format("INO2{0}{1}", IndexORI2, Splite));
                }

                // With isShowAll, BGT2 is written even when BackgroundType2 is negative.
                if ( isShowAll  ||  BackgroundType2 >= 0)
                {
                    retCode.Append(string.Format("BGT2{0}{1}", BackgroundType2, Splite));
                }

                if ( isShowAll  || (  RowMinHeight2 > 0 && RowMaxHeight2 > 0))
                {
                    retCode.Append(string.Format("HEI2{0}{1}HEA2{2}{3}", RowMinHeight2, Splite, RowMaxHeight2, Splite));
                }

                // Because && binds tighter than ||, this reads as isShowAll || (both gaps
                // positive), the same test as the parenthesised height check above.
                if ( isShowAll  ||  CharsMinCgap2 > 0 && CharsMaxCgap2 > 0)
                {
                    retCode.Append(string.Format("CGI2{0}{1}CGA2{2}{3}", CharsMinCgap2, Splite, CharsMaxCgap2, Splite));
                }
                if (CharsSelectList2.Count > 0)
                {
                    retCode.Append("CDS2");
                    foreach (string item in CharsSelectList2)
                    {
                        retCode.Append(item + ",");
                    }
                    retCode.Remove(retCode.Length - 1, 1);

                    retCode.Append(";");
                }
                #endregion
            }


            // Group 3 follows the same rules as group 2 and is written when RowsCount is 3 or
            // more, or with isShowAll.
            if ( isShowAll  ||  RowsCount >= 3)
            {
                #region 组3
                if ( IsEnableRowAngle3)
                {
                    retCode.Append(string.Format("ANI3{0}{1}ANA3{2}{3}", MinRowAngle3, Splite, MaxRowAngle3, Splite));
                }

                if (isShowAll || CharsCount3 > 0)
                {
                    retCode.Append(string.Format("CHC3{0}{1}", CharsCount3, Splite));
                }
                if (isShowAll || IndexORI3 > 0)
                {
                    retCode.Append(string.Format("INO3{0}{1}", IndexORI3, Splite));
                }

                if ( isShowAll || BackgroundType3 >= 0)
                {
                    retCode.Append(string.Format("BGT3{0}{1}", BackgroundType3, Splite));
                }

                if ( isShowAll || (RowMinHeight3 > 0 && RowMaxHeight3 > 0))
                {
                    retCode.Append(string.Format("HEI3{0}{1}HEA3{2}{3}", RowMinHeight3, Splite, RowMaxHeight3, Splite));
                }

                if (  isShowAll || CharsMinCgap3 > 0 && CharsMaxCgap3 > 0)
                {
                    retCode.Append(string.Format("CGI3{0}{1}CGA3{2}{3}", CharsMinCgap3, Splite, CharsMaxCgap3, Splite));
                }
                // Like the other lists, CDS3 is never forced by isShowAll; an empty list writes
                // nothing.
                if (CharsSelectList3.Count > 0)
                {
                    retCode.Append("CDS3");
                    foreach (string item in CharsSelectList3)
                    {
                        retCode.Append(item + ",");
                    }
                    retCode.Remove(retCode.Length - 1, 1);

                    retCode.Append(";");
                }
                #endregion
            }
            
            // Trim(';') drops the separator left after the last item, so the result never ends
            // with ';' and splitting it yields no empty item.
            return retCode.ToString().Trim(';');

        }
        /// <summary>
        /// 通过规则赋值
        /// </summary>
        /// <param name="rule"></param>
        /// <returns></returns>
        public int   SetValueByRule(string rule)
        {
            // The result is the number of ';'-separated items. It is made negative once if any
            // item has an unknown key, and it is 0 when rule does not start with "TRC". For
            // example, "TRC*1;LTP2;XYZ9" sets RowsCount and LocType and returns -3.
            int  ruleLength = 0;
            // A string that does not begin with TRC changes no property, and a null rule throws
            // NullReferenceException on this call.
            if (rule.StartsWith("TRC"))
            {
                // Properties whose keys are absent keep their current values, so the outcome
                // depends on the instance's prior state. Items are not trimmed, so a space before
                // a key makes that item unknown. An empty item makes the Substring below throw
                // ArgumentOutOfRangeException; a trailing ';' produces one.
                string[] rules = rule.Split(new char[] { ';' });
                ruleLength = rules.Length;
                foreach (var item in rules)
                {
                    // Three-letter keys for the shared values are tried first. Any other item
                    // falls to the default branch, which compares four characters to pick a group
                    // key.
                    switch (item.Substring(0,3))
                    {
                        case "TRC":
                            // Only the last character is parsed, so "TRC*2" gives 2 and the
                            // characters between the key and that digit are never read.
                            RowsCount = int.Parse(item.Substring(item.Length - 1));
                            break;
                        case "LTP":
                            // GetComIntValue parses everything after the three-letter key, e.g.
                            // "LTP2" gives 2 and "TXS-1" gives -1.
                            LocType = GetComIntValue(item);
                            break;
                        case "TXS":
                            StartX = GetComIntValue(item);
                            break;
                        case "TXE":
                            EndX = GetComIntValue(item);
                            break;
                        case "TYS":
                            StartY = GetComIntValue(item);
                            break;
                        case "TYE":
                            EndY = GetComIntValue(item);
                            break;
                        case "TOS":
                        // TOS and TOX both set OffsetX; GetCurrentRule writes only TOS.
                        case "TOX":
                            OffsetX = GetComIntValue(item);
                            break;
                        case "TOY":
                            OffsetY = GetComIntValue(item);
                            break;
                        case "TOA":
                            OffsetAngle = GetComIntValue(item);
                            break;
                        default:
                            // Substring(0, 4) needs at least four characters, so a three-character
                            // item that matched no shared key throws ArgumentOutOfRangeException
                            // here.
                            switch (item.Substring(0, 4))
                            {
                                case "ANI1":
                                    // Reading either angle bound turns IsEnableRowAngle1 on, so
                                    // GetCurrentRule writes the pair again. A string without ANI1
                                    // or ANA1 leaves the flag as it was.
                                    MinRowAngle1 = GetRowsIntValue(item);
                                    IsEnableRowAngle1 = true;
                                    break;
                                case "ANA1":
                                    MaxRowAngle1 = GetRowsIntValue(item);
                                    IsEnableRowAngle1 = true;
                                    break;
                                case "CHC1":
                                    CharsCount1 = GetRowsIntValue(item);
                                    break;
                                case "INO1":
                                    IndexORI1 = GetRowsIntValue(item);
                                    break;
                                case "BGT1":
                                    BackgroundType1 = GetRowsIntValue(item);
                                    break;
                                case "HEI1":
                                    RowMinHeight1 = GetRowsIntValue(item);
                                    break;
                                case "HEA1":
                                    RowMaxHeight1 = GetRowsIntValue(item);
                                    break;
                                case "CGI1":
                                    CharsMinCgap1 = GetRowsIntValue(item);
                                    break;
                                case "CGA1":
                                    CharsMaxCgap1 = GetRowsIntValue(item);
                                    break;
                                case "CDS1":
                                    // The list is cleared before loading, so CDS1 replaces the
                                    // entries rather than appending; "CDS1A,B" leaves exactly "A"
                                    // and "B".
                                    CharsSelectList1.Clear();
                                    CharsSelectList1.AddRange(GetRowsStringValue(item));
                                    break;
                                // Group 2 and group 3 cases repeat the group 1 handling, each
                                // writing its own numbered properties and enabling its own angle
                                // flag.
                                case "ANI2":
                                    MinRowAngle2 = GetRowsIntValue(item);
                                    IsEnableRowAngle2 = true;
                                    break;
                                case "ANA2":
                                    MaxRowAngle2 = GetRowsIntValue(item);
                                    IsEnableRowAngle2 = true;
                                    break;
                                case "CHC2":
                                    CharsCount2 = GetRowsIntValue(item);
                                    break;
                                case "INO2":
                                    IndexORI2 = GetRowsIntValue(item);
                                    break;
                                case "BGT2":
                                    BackgroundType2 = GetRowsIntValue(item);
                                    break;
                                case "HEI2":
                                    RowMinHeight2 = GetRowsIntValue(item);
                                    break;
                                case "HEA2":
                                    RowMaxHeight2 = GetRowsIntValue(item);
                                    break;
                                case "CGI2":
                                    CharsMinCgap2 = GetRowsIntValue(item);
                                    break;
                                case "CGA2":
                                    CharsMaxCgap2 = GetRowsIntValue(item);
                                    break;
                                case "CDS2":
                                    CharsSelectList2.Clear();
                                    CharsSelectList2.AddRange(GetRowsStringValue(item));
                                    break;
                                case "ANI3":
                                    MinRowAngle3 = GetRowsIntValue(item);
                                    IsEnableRowAngle3 = true;
                                    break;
                                case "ANA3":
                                    MaxRowAngle3 = GetRowsIntValue(item);
                                    IsEnableRowAngle3 = true;
                                    break;
                                case "CHC3":
                                    CharsCount3 = GetRowsIntValue(item);
                                    break;
                                case "INO3":
                                    IndexORI3 = GetRowsIntValue(item);
                                    break;
                                case "BGT3":
                                    BackgroundType3 = GetRowsIntValue(item);
                                    break;
                                case "HEI3":
                                    RowMinHeight3 = GetRowsIntValue(item);
                                    break;
                                case "HEA3":
                                    RowMaxHeight3 = GetRowsIntValue(item);
                                    break;
                                case "CGI3":
                                    CharsMinCgap3 = GetRowsIntValue(item);
                                    break;
                                case "CGA3":
                                    CharsMaxCgap3 = GetRowsIntValue(item);
                                    break;
                                case "CDS3":
                                    CharsSelectList3.Clear();
                                    CharsSelectList3.AddRange(GetRowsStringValue(item));
                                    break;
                                default:
                                    // Only the first unknown key flips the sign, because later
                                    // ones see a negative count. ruleLength is positive at the
                                    // first flip because Split always returns at least one item.
                                    if (ruleLength > 0)
                                    {
                                        ruleLength *= -1;
                                    }
                                    break;
                            }
                            break;
                    }
                }
               
                return ruleLength;
            }
            else
            {
                // Returns 0 here; this cannot be mistaken for a parsed count, since a TRC string
                // always splits into at least one item.
                return ruleLength;
            }
        }

        private void InitValues()
        {

        }



        #region 通用
        /// <summary>
        /// 解析行数据
        /// </summary>
        /// <param name="item"></param>
        private int GetRowsIntValue(string item)
        {
            // Skips the four-character group key, e.g. "HEI125" gives 25. int.Parse throws
            // FormatException for a non-numeric remainder and OverflowException beyond the int
            // range.
            return int.Parse(item.Substring(4));
        }
      

        private string[] GetRowsStringValue(string item)
        {
            return item.Substring(4).Split(new char[]{','});
        }

        private int  GetComIntValue(string item)
        {
            // Skips the three-letter shared key and parses the rest, with the same exceptions as
            // GetRowsIntValue.
            return int.Parse(item.Substring(3));
        }
        #endregion
        /// <summary>
        /// Returns object's default text, the full type name, not the rule; GetCurrentRule produces
        /// the rule string.
        /// </summary>
        public override string ToString()
        {
            return base.ToString();
        }

      
    }

    #endregion

    /// <summary>
    /// Holds a rectangle's use flag, rotation angle, size and start point. All values default to
    /// false or 0, and nothing here validates them.
    /// </summary>
    internal class RectData
    {
        public bool IsUsed { get; set; }
        public int Angle { get; set; }

        public int Height { get; set; }
        public int Width{ get; set; }
        public int StartX { get; set; }
        public int StartY { get; set; }
    }

}

namespace MetaOCRSet.Properties
{
    /// <summary>
    ///   一个强类型的资源类，用于查找本地化的字符串等。
    /// </summary>
    // 此类是由 StronglyTypedResourceBuilder
    // 类通过类似于 ResGen 或 Visual Studio 的工具自动生成的。
    // 若要添加或移除成员，请编辑 .ResX 文件，然后重新运行 ResGen
    // (以 /str 作为命令选项)，或重新生成 VS 项目。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {

        /// <summary>
        /// Stays null until the ResourceManager property is first read, then holds the one manager
        /// that every getter uses.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// Null until Culture is set. When null is passed to GetObject, the manager uses the
        /// current thread's CurrentUICulture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        /// <summary>
        ///   返回此类使用的缓存的 ResourceManager 实例。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // The manager is built only once and cached in resourceMan, so every later read
                // returns the same instance.
                if (object.ReferenceEquals(resourceMan, null))
                {
                    // The base name must match the embedded resources name in this assembly.
                    // Otherwise the first GetObject call throws MissingManifestResourceException.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("MetaOCRSet.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   使用此强类型资源类，为所有资源查找
        ///   重写当前线程的 CurrentUICulture 属性。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                // Setting Culture affects every later bitmap lookup in this class, since each
                // getter passes resourceCulture to GetObject.
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap baocun
        {
            get
            {
                // GetObject returns null when no resource has this name, and the cast then gives a
                // null Bitmap. A resource of another type makes the cast throw
                // InvalidCastException.
                object obj = ResourceManager.GetObject("baocun", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap BarCodeEdit
        {
            get
            {
                object obj = ResourceManager.GetObject("BarCodeEdit", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap bianxie
        {
            get
            {
                object obj = ResourceManager.GetObject("bianxie", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap camera1
        {
            get
            {
                object obj = ResourceManager.GetObject("camera1", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap chushihua
        {
            get
            {
                object obj = ResourceManager.GetObject("chushihua", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap control
        {
            get
            {
                object obj = ResourceManager.GetObject("control", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap Control_s
        {
            get
            {
                object obj = ResourceManager.GetObject("Control_s", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap ConvertTool
        {
            get
            {
                object obj = ResourceManager.GetObject("ConvertTool", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap copy
        {
            get
            {
                object obj = ResourceManager.GetObject("copy", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap dakai
        {
            get
            {
                object obj = ResourceManager.GetObject("dakai", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap disconnect
        {
            get
            {
                object obj = ResourceManager.GetObject("disconnect", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap duqu
        {
            get
            {
                object obj = ResourceManager.GetObject("duqu", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap FS36
        {
            get
            {
                object obj = ResourceManager.GetObject("FS36", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap FS39
        {
            get
            {
                object obj = ResourceManager.GetObject("FS39", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap FS56N
        {
            get
            {
                object obj = ResourceManager.GetObject("FS56N", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap FS76
        {
            get
            {
                object obj = ResourceManager.GetObject("FS76", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap fuzhi
        {
            get
            {
                object obj = ResourceManager.GetObject("fuzhi", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap FV
        {
            get
            {
                object obj = ResourceManager.GetObject("FV", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap FV100
        {
            get
            {
                object obj = ResourceManager.GetObject("FV100", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap FV50
        {
            get
            {
                object obj = ResourceManager.GetObject("FV50", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap grid_dot
        {
            get
            {
                object obj = ResourceManager.GetObject("grid_dot", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap help
        {
            get
            {
                object obj = ResourceManager.GetObject("help", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap ImageDecode
        {
            get
            {
                object obj = ResourceManager.GetObject("ImageDecode", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap infomation
        {
            get
            {
                object obj = ResourceManager.GetObject("infomation", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap draretorLOGO1
        {
            get
            {
                object obj = ResourceManager.GetObject("draretorLOGO1", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap IO
        {
            get
            {
                object obj = ResourceManager.GetObject("IO", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap led
        {
            get
            {
                object obj = ResourceManager.GetObject("led", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap lianjie
        {
            get
            {
                object obj = ResourceManager.GetObject("lianjie", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap MultiBarCodeRules
        {
            get
            {
                object obj = ResourceManager.GetObject("MultiBarCodeRules", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap niantie
        {
            get
            {
                object obj = ResourceManager.GetObject("niantie", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap ocr
        {
            get
            {
                object obj = ResourceManager.GetObject("ocr", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap qingkong
        {
            get
            {
                object obj = ResourceManager.GetObject("qingkong", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap resize_actual
        {
            get
            {
                object obj = ResourceManager.GetObject("resize_actual", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap Resume_factory
        {
            get
            {
                object obj = ResourceManager.GetObject("Resume_factory", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap run
        {
            get
            {
                object obj = ResourceManager.GetObject("run", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap shezhi
        {
            get
            {
                object obj = ResourceManager.GetObject("shezhi", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap sqltiaoshi
        {
            get
            {
                object obj = ResourceManager.GetObject("sqltiaoshi", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap suo
        {
            get
            {
                object obj = ResourceManager.GetObject("suo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap Sync
        {
            get
            {
                object obj = ResourceManager.GetObject("Sync", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap tiaoshi
        {
            get
            {
                object obj = ResourceManager.GetObject("tiaoshi", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap tree_Hover
        {
            get
            {
                object obj = ResourceManager.GetObject("tree_Hover", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap tree_NodeCollaps
        {
            get
            {
                object obj = ResourceManager.GetObject("tree_NodeCollaps", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap tree_NodeExpend
        {
            get
            {
                object obj = ResourceManager.GetObject("tree_NodeExpend", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap tree_Selected
        {
            get
            {
                object obj = ResourceManager.GetObject("tree_Selected", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap wait
        {
            get
            {
                object obj = ResourceManager.GetObject("wait", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap WriterY
        {
            get
            {
                object obj = ResourceManager.GetObject("WriterY", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap zhuanhuan
        {
            get
            {
                object obj = ResourceManager.GetObject("zhuanhuan", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap zoom_in
        {
            get
            {
                object obj = ResourceManager.GetObject("zoom_in", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   查找 类型 System.Drawing.Bitmap 的本地化资源。
        /// </summary>
        internal static System.Drawing.Bitmap zoom_out
        {
            get
            {
                // Names are matched by the exact string, case included, so renaming a key in the
                // .resx also requires changing the literal passed to GetObject.
                object obj = ResourceManager.GetObject("zoom_out", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
