// Stand-in for the seal-making ActiveX control {3F1A0364-AD32-4E2F-B550-14B878E2ECB1}, which drives
// a camera and a USB key through COM; compiled only where the OS is not Windows. It has just the
// members StandardSealForm calls. The camera is the image file that the environment variable
// SEAL_CAMERA_IMAGE names; the inserted key is the folder that SEAL_UKEY_DIR names.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace SealWebHost
{
    [Guid("3F1A0364-AD32-4E2F-B550-14B878E2ECB1")]
    internal sealed class MakeSealOcx
    {
        private const int KeyCapacity = 4;
        private const int NoKey = -200;
        private const int KeyFull = 49;
        private const int Failed = -1;

        private readonly Dictionary<string, string> values = new Dictionary<string, string>();
        private readonly List<MadeSeal> madeSeals = new List<MadeSeal>();
        private string encBmp;
        private byte[] picture;
        private string pictureExtension;
        private int lastSeq;

        public int RemovedCard2 { get; set; }
        public double fBmpWidthMM { get; private set; }
        public double fBmpHeightMM { get; private set; }
        public string fSealWidthMM { get; set; }
        public string fSealHeightMM { get; set; }
        public string strSealName { get; set; }
        public int strSealID { get; set; }
        public string strCompName { get; set; }
        public int lBitCount { get; set; }

        /// <summary>
        /// FROM_CAM takes a picture with the camera; its size in millimetres follows from its pixels
        /// and resolution. With no camera image there is no picture.
        /// </summary>
        public string strbmpPath
        {
            set
            {
                ResetContent();
                string camera = Environment.GetEnvironmentVariable("SEAL_CAMERA_IMAGE");
                if (value != "FROM_CAM" || string.IsNullOrEmpty(camera) || !File.Exists(camera))
                {
                    return;
                }

                byte[] data = File.ReadAllBytes(camera);
                using (Image image = Image.FromStream(new MemoryStream(data)))
                {
                    fBmpWidthMM = image.Width * 25.4 / image.HorizontalResolution;
                    fBmpHeightMM = image.Height * 25.4 / image.VerticalResolution;
                }
                picture = data;
                pictureExtension = Path.GetExtension(camera);
            }
        }

        public void SetValue(string name, string value)
        {
            values[name] = value;
        }

        public void SetEncBmp(string password)
        {
            encBmp = password;
        }

        public void ResetContent()
        {
            picture = null;
            fBmpWidthMM = 0;
            fBmpHeightMM = 0;
        }

        public void NewSealStart()
        {
            fSealWidthMM = null;
            fSealHeightMM = null;
            strSealName = null;
            strCompName = null;
        }

        public int NewSealEnd()
        {
            if (picture == null || ParseMM(fSealWidthMM) <= 0 || ParseMM(fSealHeightMM) <= 0)
            {
                return 1;
            }

            madeSeals.Add(new MadeSeal
            {
                Seq = ++lastSeq,
                Fields = new[]
                {
                    "name=" + strSealName,
                    "company=" + strCompName,
                    "id=" + strSealID.ToString(CultureInfo.InvariantCulture),
                    "width=" + fSealWidthMM,
                    "height=" + fSealHeightMM
                },
                Picture = picture,
                PictureExtension = pictureExtension
            });
            return 0;
        }

        /// <summary>
        /// Writes the last made seal into the key folder as sealN.txt with a copy of its picture.
        /// </summary>
        public int SaveSeal(int mode, string password, int index)
        {
            string key = Environment.GetEnvironmentVariable("SEAL_UKEY_DIR");
            if (string.IsNullOrEmpty(key) || !Directory.Exists(key))
            {
                return NoKey;
            }

            int stored = Directory.GetFiles(key, "seal*.txt").Length;
            if (stored >= KeyCapacity)
            {
                return KeyFull;
            }
            if (madeSeals.Count == 0)
            {
                return Failed;
            }

            MadeSeal seal = madeSeals[madeSeals.Count - 1];
            string name = Path.Combine(key, "seal" + (stored + 1).ToString(CultureInfo.InvariantCulture));
            try
            {
                // The picture goes first: a seal counts as stored once its sealN.txt stands.
                File.WriteAllBytes(name + seal.PictureExtension, seal.Picture);
                File.WriteAllLines(name + ".txt", seal.Fields);
                return 0;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return Failed;
            }
        }

        /// <summary>
        /// Gives the sequence number of the made seal after seq (0 for the first), or 0 when none is.
        /// </summary>
        public int GetNextSeal(int seq)
        {
            MadeSeal next = madeSeals.Find(seal => seal.Seq > seq);
            return next == null ? 0 : next.Seq;
        }

        public void DelSeal(int seq)
        {
            madeSeals.RemoveAll(seal => seal.Seq == seq);
        }

        private static double ParseMM(string text)
        {
            double value;
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        private sealed class MadeSeal
        {
            public int Seq;
            public string[] Fields;
            public byte[] Picture;
            public string PictureExtension;
        }
    }
}
