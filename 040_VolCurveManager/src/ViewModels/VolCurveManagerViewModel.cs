/*
 * Holds one variety's month list, name, code and exchange code, copied from a ClassTypeInfo by
 * Initial, which then logs through the module's shared writer. The properties raise no change
 * notifications, so values set after the view binds will not appear on screen.
 */
using Prism.Mvvm;
using Puzzle.Predefine.Domains;
using System.Collections.Generic;

namespace VolCurveManager.ViewModels
{
    public class VolCurveManagerViewModel : BindableBase
    {
        public List<string> MonthList { get; set; }

        public string VarietyName { get; set; } = "";

        public string VarietyNameCode { get; set; } = "";

        public string Exchange { get; set; } = "";

        public VolCurveManagerViewModel()
        {
        }

        public void Initial(ClassTypeInfo objInfo)
        {
            this.MonthList = objInfo.MonthList;
            this.VarietyNameCode = objInfo.Code;
            this.VarietyName = objInfo.Name;
            this.Exchange = objInfo.ExchangeInfo.Code;

            this.WriteLog("Initial()");
        }

        private void WriteLog(string strMsg, bool bIsException = false)
        {
            // Each log line is prefixed with the variety code and the class tag in brackets.
            VolCurveManagerModule.WriteLog(string.Format("[{0}][VolCurveManagerViewModel]{1}", this.VarietyNameCode, strMsg), bIsException);
        }
    }
}
