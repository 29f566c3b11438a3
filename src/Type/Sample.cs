/*
 * Builds a display-ready sample from a stored Values record. The raw fields are copied first. The
 * phase arrays and settings bytes then go through ChroneData and one AnData per phase, A, B and C.
 * Each phase's positive and negative QM and NQN results are rounded to two decimals and stored as
 * current-culture strings. RuleLevel later parses these strings back into numbers. StatusReg comes
 * from a status word inside the settings bytes.
 */
using BO_Chrone;
using System;
using System.Web;

namespace ChroneService.Type
{
    public class Sample
    {

        static int CountSample = 0;
        public int IdValues { get; set; }
        public Nullable<System.DateTime> datetime { get; set; }
        public byte[] settings { get; set; }
        public byte[] ph_a { get; set; }
        public byte[] ph_b { get; set; }
        public byte[] ph_c { get; set; }
        public Nullable<int> ElementId { get; set; }
        public string QmPosA { get; set; }
        public string QmNegA { get; set; }
        public string QmPosB { get; set; }
        public string QmNegB { get; set; }
        public string QmPosC { get; set; }
        public string QmNegC { get; set; }
        public string NQNPosA { get; set; }
        public string NQNNegA { get; set; }
        public string NQNPosB { get; set; }
        public string NQNNegB { get; set; }
        public string NQNPosC { get; set; }
        public string NQNNegC { get; set; }

        public bool StatusReg { get; set; }

        /// <summary>
        /// item.datetime must be non-null, because .Value throws otherwise. item.settings must hold
        /// at least 118 bytes for the status read below.
        /// </summary>
        public Sample(Values item)
        {
            IdValues = item.Id;
            datetime = item.datetime;
            settings = item.settings;
            ph_a = item.ph_a;
            ph_b = item.ph_b;
            ph_c = item.ph_c;
            ElementId = item.ElementId;

            var chrone = new ChroneData(item.datetime.Value, item.settings, item.ph_a, item.ph_b, item.ph_c);
            // Array positions 0, 1 and 2 correspond to phases A, B and C, which the assignments
            // below rely on.
            var andata = new AnData[3] { new AnData(chrone, 'A', 0), new AnData(chrone, 'B', 0), new AnData(chrone, 'C', 0) };
            QmPosA = Math.Round(andata[0].an_pos.QM, 2).ToString();
            QmNegA = Math.Round(andata[0].an_neg.QM, 2).ToString();
            NQNPosA = Math.Round(andata[0].an_pos.NQN, 2).ToString();
            NQNNegA = Math.Round(andata[0].an_neg.NQN, 2).ToString();
            QmPosB = Math.Round(andata[1].an_pos.QM, 2).ToString();
            QmNegB = Math.Round(andata[1].an_neg.QM, 2).ToString();
            NQNPosB = Math.Round(andata[1].an_pos.NQN, 2).ToString();
            NQNNegB = Math.Round(andata[1].an_neg.NQN, 2).ToString();
            QmPosC = Math.Round(andata[2].an_pos.QM, 2).ToString();
            QmNegC = Math.Round(andata[2].an_neg.QM, 2).ToString();
            NQNPosC = Math.Round(andata[2].an_pos.NQN, 2).ToString();
            NQNNegC = Math.Round(andata[2].an_neg.NQN, 2).ToString();
            // The two status bytes are taken at offsets 116 and 117 of the settings block.
            var status = new MainStatus(new byte[] { item.settings[116], item.settings[117] });
            // True only when autosearch is off, the data-corrupt flag is clear and data-ready is
            // set.
            StatusReg = !status.Autosearch && !status.DataCorrupt && status.DataReady;
        }

    }
}
