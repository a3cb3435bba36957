/*
 * Data holders for finding keywords in a PDF: keyPointWite carries the input (file path and a
 * PosBean), while KeyPointWrite and pdfpageinfo carry results as lists of PosSingBen and PageWith
 * and turn themselves into JSON. Each property is a bare get/set pair over a private field, with
 * no checks.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TorsaLio
{
    /// <summary>
    /// 关键字定位参数
    /// </summary>
    public class keyPointWite
    {
        private string Filepath;
        /// <summary>
        /// pdf文件路径
        /// </summary>
        public string filepath
        {
            get { return Filepath; }
            set { Filepath = value; }
        }

        private PosBean SignPos;
        /// <summary>
        /// 关键字
        /// </summary>
        public PosBean signPos
        {
            get { return SignPos; }
            set { SignPos = value; }
        }
    }

    /// <summary>
    /// 关键字坐标列表
    /// </summary>
    public class KeyPointWrite
    {
        private List<PosSingBen> Position;
        /// <summary>
        /// 关键字所在页面和坐标
        /// </summary>
        public List<PosSingBen> position
        {
            get { return Position; }
            set { Position = value; }
        }

        /// <summary>
        /// 将类中的所有属性转换为Json字符串
        /// </summary>
        /// <returns></returns>
        public String ToJsonString()
        {
            // Newtonsoft writes only the public properties, under their declared names, so the key
            // is "position" here and "pageWidth" in pdfpageinfo; an unset list is written as null
            // rather than left out.
            return JsonConvert.SerializeObject(this);
        }
    }

    /// <summary>
    /// pdf各页面宽高
    /// </summary>
    public class pdfpageinfo
    {
        private List<PageWith> PageWidth;
        /// <summary>
        /// 各页面宽度和高度
        /// </summary>
        public List<PageWith> pageWidth
        {
            get { return PageWidth; }
            set { PageWidth = value; }
        }

        /// <summary>
        /// 将类中的所有属性转换为Json字符串
        /// </summary>
        /// <returns></returns>
        public String ToJsonString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
