/*
 * Writes one channel's chromatogram to a binary stream in three parts: the timestamp count, then
 * one spectrum per timestamp handed to TSpectrum.Process, then a time/intensity trace handed to
 * TChannel1D.Process. A new Chrom is bound to the channel by adding its ChannelId, and its Ranges
 * array of at least six floats bounds both the 3D fetch and the 2D fetch. With use3D, each
 * spectrum is sliced from one Get3D matrix, optionally dropping zero intensities. Otherwise each
 * timestamp makes its own GetSpectra call. A wrong data shape throws ApplicationException.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.CommandLine;
using MillenniumToolkit;

namespace empower2mcds.Tornero
{
    class TChannel2D1D
    {
        /// <summary>
        /// use3D picks between slicing the single matrix and fetching per timestamp, and
        /// filterZeros only has an effect when use3D is true.
        /// </summary>
        internal static void Process(Channel aChannel, BinaryWriter aWriter, bool use3D = true, bool filterZeros = false)
        {
            int i_channelId = aChannel.Get("ChannelId");
            Chrom chrom = new Chrom();
            chrom.Ids.Add(i_channelId);

            dynamic ranges = chrom.Ranges;
            // Ranges is dynamic, so this type and length check guards the later indexing of
            // ranges[0] to ranges[3].
            if (!(ranges is float[] && ranges.Length >= 6))
            {
                throw new System.ApplicationException("Inconsistent data");
            }

            dynamic data = chrom.Get3D(ranges[0], ranges[1], ranges[2], ranges[3]);
            if (data.Length < 3)
            {
                throw new System.ApplicationException("Inconsistent data");
            }

            // If any of the three casts fails, neither the count nor the spectra are written, but
            // the 2D representation below is still written.
            if (data[0] is float[] timestamps && data[1] is float[,] intensities && data[2] is float[] wavelengths)
            {
                int nrOfTimestamps = timestamps.Length;
                // The count is written before any spectrum, so a reader knows how many spectrum
                // records follow.
                aWriter.Write(nrOfTimestamps);
                TLogger.Info($" - Spectra size: {nrOfTimestamps}");
                TLogger.Interactive(" - Processing: ");
                for (int i_ts = 0; i_ts < nrOfTimestamps; i_ts++)
                {
                    // Integer division gives whole percentages; with 3 timestamps the first pass
                    // shows 100*1/3 = 33%.
                    TLogger.ReplaceLine($" - Processing: {100 * (i_ts+1) / nrOfTimestamps}%    ");

                    float ts = timestamps[i_ts];
                    if (use3D)
                    {
                        if (filterZeros)
                        {
                            // Intensities and wavelengths are filtered together so the two lists
                            // stay index-aligned; a row that is all zeros yields two empty arrays.
                            List<float> preFilteredIntensities = new List<float>();
                            List<float> preFilteredWavelengths = new List<float>();
                            for (int i_wavelength = 0; i_wavelength < wavelengths.Length; ++i_wavelength)
                            {
                                if (intensities[i_ts, i_wavelength] != 0)
                                {
                                    preFilteredIntensities.Add(intensities[i_ts, i_wavelength]);
                                    preFilteredWavelengths.Add(wavelengths[i_wavelength]);
                                }
                            }

                            float[] preFilteredIntensitesArray = preFilteredIntensities.ToArray();
                            float[] preFilteredWavelengthsArray = preFilteredWavelengths.ToArray();
                            // The spectrum index passed on is 1-based, so the first timestamp is
                            // spectrum 1.
                            TSpectrum.Process(i_ts+1, ts, ref preFilteredWavelengthsArray, ref preFilteredIntensitesArray, ranges, aWriter);
                        }
                        else
                        {
                            // Copies row i_ts out of the 2D matrix, because the callee takes a
                            // one-dimensional array.
                            float[] rowIntensities = new float[wavelengths.Length];
                            for (int i_wavelength = 0; i_wavelength < wavelengths.Length; ++i_wavelength)
                            {
                                rowIntensities[i_wavelength] = intensities[i_ts, i_wavelength];
                            }

                            TSpectrum.Process(i_ts+1, ts, ref wavelengths, ref rowIntensities, ranges, aWriter);
                        }
                    }
                    else
                    {
                        // The timestamp from Get3D is used only to query this call, and the rt it
                        // returns is what gets written.
                        dynamic spectraData = chrom.GetSpectra(ranges[2], ranges[3], ts);
                        if (spectraData.Length < 3)
                        {
                            throw new System.ApplicationException("Inconsistent data");
                        }

                        float rt;
                        float[] wavelength, spectra;
                        object justTs = spectraData[0];
                        if (justTs is float)
                        {
                            rt = (float)justTs;
                            wavelength = spectraData[1] as float[];
                            if (wavelength != null)
                            {
                                spectra = spectraData[2] as float[];
                                if (spectra != null)
                                {
                                    TSpectrum.Process(i_ts+1, rt, ref wavelength, ref spectra, ranges, aWriter);
                                    // The continue skips the throw below, which is reached only
                                    // when one of the casts fails.
                                    continue;
                                }
                            }
                        }
                        throw new System.ApplicationException("Inconsistent data");
                    }
                }
                // Blanks the progress line and then resets it to empty.
                TLogger.ReplaceLine($"                                  ");
                TLogger.ReplaceLine($"");
            }

            // This runs after the spectra, so the trace always follows them in the stream.
            Write2DRepresentation(chrom, aWriter);
        }

        private static void Write2DRepresentation(Chrom aChrom, BinaryWriter aWriter)
        {
            // The flag is set before Ranges is read and before the 2D data is fetched.
            aChrom.OutputTimeData = true;
            dynamic ranges = aChrom.Ranges;
            if (!(ranges is float[] && ranges.Length >= 6))
            {
                throw new System.ApplicationException("Inconsistent data");
            }

            dynamic data = aChrom.Get2DRepresentation(ranges[0], ranges[1]);

            float[] timestamps = data[0] as float[];
            // If either cast fails, the method returns without writing anything and without an
            // error.
            if (timestamps != null)
            {
                float[] intensities = data[1] as float[];
                if (intensities != null)
                {
                    TChannel1D.Process(ref timestamps, ref intensities, ranges, aWriter);
                }
            }
        }
    }
}
