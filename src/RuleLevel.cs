/*
 * Turns a sample's Qm readings into alarm flags by comparing them against two set points and a
 * mode level.
 */
using ChroneService.Type;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace ChroneService
{
    /// <summary>
    /// Обработка аварийных сигналов
    /// </summary>
    public static class RuleLevel
    {
        
        /// <summary>
        /// Получение признака уровня
        /// </summary>
        internal static bool[] SeverityLvl(Sample sample, double qmMode, SetPoints setPoints, double levelMode, string name)
        {
            // The six strings are parsed back with the current culture, matching how Sample
            // formatted them. Only the largest of the six is compared.
            var max = new List<double>()
                {
                Convert.ToDouble(sample.QmNegA),
                Convert.ToDouble(sample.QmPosA),
                Convert.ToDouble(sample.QmNegB),
                Convert.ToDouble(sample.QmPosB),
                Convert.ToDouble(sample.QmNegC),
                Convert.ToDouble(sample.QmPosC)
                }.Max();

            // Index 0 is always true; indexes 1 and 2 are the set-point bands and index 3 is the
            // extra mode flag.
            bool[] lvl = new bool[4] { true, false, false, false };
            
            // With FirstValue 10 and SecondValue 20, a max of 15 sets lvl[1] only. A null set
            // point makes the comparison false, so its flag stays false.
            if (max >= setPoints.FirstValue && max < setPoints.SecondValue)
            {
                lvl[1] = true;
            }
            
            // With the same set points, a max of 25 sets lvl[2] and leaves lvl[1] false, so the
            // two bands never both fire while FirstValue is at most SecondValue.
            if (max >= setPoints.SecondValue)
            {                
                lvl[2] = true;
            }

            // This check is independent of the set points and can be true alongside any band.
            if (qmMode > levelMode)
            {
                lvl[3] = true; 
            }
            LoggerTxt.WriteLog($"Max Qm = {max}",name);
            LoggerTxt.WriteLog($"Сигнализация: Уставка 1 = {lvl[1]}, Уставка 2 = " +
                $"{lvl[2]}, Доп.Уставка = {lvl[3]}", name);
            return lvl;
        }

    }
}
