/*
 * Exposes a Clearcore2 Sample's acquisition method as IMSMethod. It gives the method name, the
 * method XML, an XML listing of sample details built on request, and a reduced instrument config
 * call. SampleInfoXML builds its document by string concatenation from the cached sample details.
 * It writes one Item element per fixed field, then one per custom field and one per peak
 * concentration. WIFFFile.GetMassSpecMethod creates a new instance for each request.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Clearcore2.Data.DataAccess.SampleData;

namespace CaldeVel
{
    /// <summary>
    /// Emulates mass spec methods in the wiff library.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class MSMethod : IMSMethod
    {
        private Sample _sampleObj;
        /// <summary>
        /// Cached only when a sample was given; otherwise it stays null and SampleInfoXML returns
        /// an empty string. Description and MethodXML read the sample directly instead.
        /// </summary>
        private SampleInfo _details;

        public MSMethod(Sample sampleObj)
        {
            _sampleObj = sampleObj;
            if(_sampleObj != null)
            {
                _details = _sampleObj.Details;
            }
        }

        public string Description
        {
            get { return _sampleObj.Details.AcquisitionMethodName; }
            set { throw new NotImplementedException(); }
        }

        public string MethodXML
        {
            // Asks the sample for its method XML on every read; nothing is stored.
            get { return _sampleObj.GetMethodXml(); }
            set { throw new NotImplementedException(); }
        }

        public string SampleInfoXML
        {
            get {
                // Returned as an empty string when there are no details.
                var result = "";
                if(_details != null)
                {
                    // Text values and names are escaped, so a quote, angle bracket or ampersand in
                    // them reads back as it is.
                    result += "<?xml version='1.0' encoding='UTF-8'?>";
                    result += "<SampleInfo>";
                    // Date and numeric values are not escaped and are formatted by String.Format
                    // with the current culture.
                    result += String.Format("<Item name='AcquisitionDateTime' value='{0}'/>", _details.AcquisitionDateTime);
                    result += String.Format("<Item name='AcquisitionMethodName' value='{0}'/>", SecurityElement.Escape(_details.AcquisitionMethodName));
                    result += String.Format("<Item name='BatchName' value='{0}'/>", SecurityElement.Escape(_details.BatchName));
                    result += String.Format("<Item name='DADDetectorName' value='{0}'/>", SecurityElement.Escape(_details.DADDetectorName));
                    result += String.Format("<Item name='DilutionFactor' value='{0}'/>", _details.DilutionFactor);
                    result += String.Format("<Item name='InjectionVolume' value='{0}'/>", _details.InjectionVolume);
                    result += String.Format("<Item name='InstrumentName' value='{0}'/>", SecurityElement.Escape(_details.InstrumentName));
                    result += String.Format("<Item name='InstrumentSerialNumber' value='{0}'/>", SecurityElement.Escape(_details.InstrumentSerialNumber));
                    result += String.Format("<Item name='Plate' value='{0}'/>", SecurityElement.Escape(_details.Plate));
                    result += String.Format("<Item name='Rack' value='{0}'/>", SecurityElement.Escape(_details.Rack));
                    result += String.Format("<Item name='SampleComment' value='{0}'/>", SecurityElement.Escape(_details.SampleComment));
                    result += String.Format("<Item name='SampleID' value='{0}'/>", SecurityElement.Escape(_details.SampleID));
                    result += String.Format("<Item name='SampleName' value='{0}'/>", SecurityElement.Escape(_details.SampleName));
                    result += String.Format("<Item name='SampleType' value='{0}'/>", SecurityElement.Escape(_details.SampleType));
                    result += String.Format("<Item name='SoftwareVersion' value='{0}'/>", SecurityElement.Escape(_details.SoftwareVersion));
                    result += String.Format("<Item name='UserName' value='{0}'/>", SecurityElement.Escape(_details.UserName));
                    result += String.Format("<Item name='Vial' value='{0}'/>", SecurityElement.Escape(_details.Vial));
                    // Custom fields become Items whose name attribute is the field's own name, so
                    // they sit beside the fixed names and may repeat one of them.
                    var n = _details.NumCustomFields;
                    for(var i = 0; i < n; i++)
                    {
                        var fieldName = SecurityElement.Escape(_details.GetCustomFieldName(i));
                        var fieldValue = SecurityElement.Escape(_details.GetCustomFieldValue(i));
                        result += String.Format("<Item name='{0}' value='{1}'/>", fieldName, fieldValue);
                    }
                    // Peaks are numbered by index, so the first two become Peak0 and Peak1. Each
                    // carries its peak name and concentration as extra attributes.
                    n = _details.NumPeakConcentrations;
                    for(var i = 0; i < n; i++)
                    {
                        var peakName = SecurityElement.Escape(_details.GetPeakName(i));
                        var peakConc = _details.GetPeakConcentration(i);
                        result += String.Format("<Item name='Peak{0}' peakName='{1}' concentration='{2}'/>", i, peakName, peakConc);
                    }
                    result += "</SampleInfo>";                    
                }
                
                return result;
            }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Quad count and model are always reported as 0; configVer carries the instrument name.
        /// </summary>
        public void GetMassSpecConfigInfo(out int pNumQuads, out int pModel, out string configVer)
        {
            pNumQuads = 0;
            pModel = 0;
            configVer = _sampleObj.Details.InstrumentName;
        }
    }
}
