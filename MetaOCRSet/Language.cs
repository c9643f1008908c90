/*
 * Translates interface text: callers pass the Chinese string, and GetString returns its English
 * entry from DicLanguage when the language setting contains "en", or the string unchanged
 * otherwise.
 */
using System.Collections.Generic;

namespace MetaOCRSet
{
    static class Language
    {
        /// <summary>
        /// 语言
        /// </summary>
        public static string language = "zh_cn";

        /// <summary>
        /// Any failed lookup, such as a key with no entry, is caught and returns the input, so
        /// untranslated strings still show in their original form.
        /// </summary>
        public static string GetString(string str)
        {
            try
            {
                // Any setting containing "en" selects English; the default "zh_cn" does not.
                if (language.Contains("en"))
                {
                    return DicLanguage[str];
                }
                else
                {
                    return str;
                }
            }
            catch
            {
                return str;
            }
        }

        /// <summary>
        /// Keys are the exact Chinese strings passed to GetString, so only exact matches are
        /// translated. Some keys map to an empty string, which drops that word from English text;
        /// "第" is removed this way from the position label in the character rule tree.
        /// </summary>
        public static Dictionary<string, string> DicLanguage { get; } = new Dictionary<string, string>
        {
            { "完成", "Finish" },
            { "下一步", "Next" },
            { "OCR配置", "OCR Edit" },
            { "上一步", "Back" },
            {"任务","Task"},
            {"无设置，所有设置默认","All Settings Default"},
            {"通用设置","Common Settings"},
            {"第1行设置","Row1 Settings"},
            { "第2行设置", "Row2 Settings" },
            { "第3行设置", "Row3 Settings" },
            {"字符行数","Rows Count"},
            {"定位方式","Mode"},
            {"任务区域X1","Task Area X1"},
            {"任务区域X2","Task Area X2"},
            {"任务区域Y1","Task Area Y1"},
            {"任务区域Y2","Task Area Y2"},
            {"偏移X","Offset X"},
            {"偏移Y","Offset Y"},
            {"偏移角度","Offset Angle"},
            {"角度最小值","MinAngle"},
            {"角度最大值","MaxAngle"},
            {"字符数量","Chars Count"},
            {"行序号","Number of Line"},
            {"背景模式","BackGround"},
            {"白底黑字","Black Characters"},
            {"黑底白字","White Characters"},
            {"字符最小高度","Min Characters Height"},
            {"字符最大高度","Max Characters Height"},
            {"字符最小间隔","Min Characters Space"},
            {"字符最大间隔","Max Characters Space"},
            {"字符匹配","Characters matching"},
            {"字符输出匹配：","Characters matching"},
            {"字符","Characters"},
            {"数字","Number"},
            {"小写字母","Low Letter"},
            {"大写字母","Up Letter"},
            {"字母","Letter"},
            {"和","&"},
            {"项",""},
            {"OCR规则代码文件","OCR Rule Code File"},
            {"位图文件","Bitmap"},
            {"确认","OK"},
            {"OCR规则","OCR Rule"},
            { "OCR规则描述:", "OCR Rule describe" },
            {"可在此增加多行描述","Add custom message"},
            {"OCR编辑界面","OCR Edit Window"},
            { "第", "" }
        };

    }
}
