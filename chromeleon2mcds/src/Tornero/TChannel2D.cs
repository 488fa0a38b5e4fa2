/*
 * Writes the spectra of a spectral field or a mass raw item: first a 32-bit count, then each
 * spectrum through TSpectrum.Process, while a percentage progress line is redrawn on the console.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Thermo.Chromeleon.Sdk.Interfaces.Data;

namespace chromeleon2mcds.Tornero {
    class TChannel2D {
        internal static void Process(ISpectralField aSpectraField, BinaryWriter aWriter) {
            TTiming lMethodTiming = new TTiming("Channel2D - Process");
            aWriter.Write(aSpectraField.Count);

            int i = 0;
            List<int> lIndexList = new List<int> { };
            // Indices 0 to Count-1 are collected so all spectra are fetched with one GetSpectra
            // call before any is written.
            for (int k = 0; k < aSpectraField.Count; k++) {
                lIndexList.Add(k);
            }

            TTiming lGetSpectraTiming = new TTiming("GetSpectra", true);
            var spectra = aSpectraField.GetSpectra(lIndexList);
            lGetSpectraTiming.StopAndLog();

            int lCount = aSpectraField.Count;

            TLogger.Info(string.Format(" - Spectra size: {0}", lCount));
            TLogger.Interactive(" - Processing: ");

            int j = 0;

            foreach (var spectrum in spectra) {
                // The percentage uses integer division, so with 8 spectra the third prints 100*3/8
                // = 37. The ++i then gives the spectrum its one-based id.
                TLogger.ReplaceLine($" - Processing: {100 * (++j) / lCount}%    ");
                TSpectrum.Process(++i, spectrum, aWriter);
            }
            TLogger.ReplaceLine("                                  ");
            TLogger.ReplaceLine("");

            lMethodTiming.StopAndLog();
        }

        internal static void Process(IMsRawItem aMass, BinaryWriter aWriter) {
            IMsFileHeader lInfo = aMass.FileHeader;

            // Scan numbers are inclusive, so First 1 and Last 250 give 250. These scan numbers are
            // also the ids written, not positions counted from 1.
            int lCount = lInfo.LastSpectrum - lInfo.FirstSpectrum + 1;
            aWriter.Write(lCount);

            TLogger.Info(string.Format(" - Spectra size: {0}", lCount));
            TLogger.Interactive(" - Processing: ");

            int j = 0;
            for (int i = lInfo.FirstSpectrum; i <= lInfo.LastSpectrum; i++) {
                TLogger.ReplaceLine(string.Format(" - Processing: {0}%    ", 100 * (++j) / lCount));
                TSpectrum.Process(i, aMass.GetSpectrum(i), aWriter);
            }
            TLogger.ReplaceLine("                                  ");
            TLogger.ReplaceLine("");
        }
    }
}
