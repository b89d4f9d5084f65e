/*
 * Opens a data source's stream as a DICOM file and wraps its dataset in an FODicomObject with the
 * source's type and path. A fresh XML tag recorder is attached when recording is enabled. Streams
 * that cannot be read give null.
 */
using DM;
using Dicom;
using System;
using System.IO;

namespace Pop
{
    public class FODicomObjectFactory : IObjectFactory
    {
        private bool UseTagRecorder { get; set; }
        /// <summary>
        /// Recording is on unless it is turned off here.
        /// </summary>
        public FODicomObjectFactory(bool _use_tag_recorder = true)
        {
            UseTagRecorder = _use_tag_recorder;
        }
        public IObject CreateObject(IDataSource _source)
        {
            DicomDataset dataset = CreateDicomDataset(_source.Stream);
            if (dataset != null)
            {
                return CreateFODicomObject(dataset, _source.SourceType, _source.FileProperties.Path.Relative, _source.FileProperties.Path.Root);
            }
            return null;
        }
        /// <summary>
        /// Any exception while parsing, such as a stream that is not DICOM, gives null, which
        /// CreateObject passes on as null.
        /// </summary>
        private DicomDataset CreateDicomDataset(Stream _stream)
        {
            DicomFile file = null;
            try
            {
                file = DicomFile.Open(_stream);
            }
            catch (Exception )
            {
                return null;
            }
            if(file == null)
            {
                return null;
            }
            return file.Dataset;
        }
        /// <summary>
        /// Each object gets its own recorder, so tag records are not shared between files.
        /// </summary>
        private IObject CreateFODicomObject(DicomDataset _dicom_dataset, string _source_type, string _relative_source, string _root_source)
        {
            DicomTagToXmlRecorder recorder = null;
            if(UseTagRecorder)
            {
                recorder = new DicomTagToXmlRecorder();
            }
            return new FODicomObject(_dicom_dataset, _source_type, _relative_source, _root_source, recorder);
        }
    }
}
