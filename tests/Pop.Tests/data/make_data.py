#!/usr/bin/python3
"""Generate small deterministic DICOM test files (run: /usr/bin/python3 make_data.py)."""
import os, struct
from pydicom.dataset import Dataset, FileMetaDataset
from pydicom.sequence import Sequence
from pydicom.tag import Tag
from pydicom.uid import ExplicitVRLittleEndian, ImplicitVRLittleEndian

HERE = os.path.dirname(os.path.abspath(__file__))
R = "1.2.826.0.1.3680043.10.999."
STUDY, FOR = R + "1.1", R + "1.2"
SER_CT, SER_LOC, SER_PLAN, SER_STRUCT, SER_DOSE, SER_RTIMG = (R + "2.%d" % i for i in range(1, 7))
SER_DOSE_REL, SER_BRACHY, SER_DOSE_UNAL, SER_DOSE_UNK = (R + "2.%d" % i for i in range(7, 11))
CT1, CT2, LOC, PLAN, STRUCT, DOSE, RTIMG = (R + "3.%d" % i for i in range(1, 8))
DOSE_REL, DOSE_UNAL, DOSE_UNK, BRACHY, OTHER_PLAN = (R + "4.%d" % i for i in range(1, 6))
CT_CLS, PLAN_CLS, STRUCT_CLS = "1.2.840.10008.5.1.4.1.1.2", "1.2.840.10008.5.1.4.1.1.481.5", "1.2.840.10008.5.1.4.1.1.481.3"
DOSE_CLS, RTIMG_CLS = "1.2.840.10008.5.1.4.1.1.481.2", "1.2.840.10008.5.1.4.1.1.481.1"


def item(**kw):
    d = Dataset()
    for k, v in kw.items():
        setattr(d, k, v)
    return d


def base(cls, uid, series, modality, series_number):
    ds = Dataset()
    ds.SOPClassUID, ds.SOPInstanceUID = cls, uid
    ds.PatientName, ds.PatientID = "Test^Patient", "PAT001"
    ds.PatientBirthDate, ds.PatientBirthTime, ds.PatientSex = "19700101", "120000", "O"
    ds.StudyInstanceUID, ds.StudyID, ds.StudyDate, ds.StudyTime = STUDY, "1", "20240102", "100000"
    ds.AccessionNumber, ds.ReferringPhysicianName = "", ""
    ds.Modality, ds.SeriesInstanceUID, ds.SeriesNumber = modality, series, series_number
    ds.InstanceNumber = 1
    return ds


def pixels(ds, rows=2, cols=2, frames=1, bits=16, values=None):
    ds.SamplesPerPixel, ds.PhotometricInterpretation = 1, "MONOCHROME2"
    ds.Rows, ds.Columns = rows, cols
    ds.BitsAllocated, ds.BitsStored, ds.HighBit, ds.PixelRepresentation = bits, bits, bits - 1, 0
    n = rows * cols * frames
    values = values if values is not None else list(range(1, n + 1))
    ds.PixelData = struct.pack("<%d%s" % (n, "H" if bits == 16 else "I"), *values)


def save(ds, rel, implicit=False):
    fm = FileMetaDataset()
    fm.MediaStorageSOPClassUID, fm.MediaStorageSOPInstanceUID = ds.SOPClassUID, ds.SOPInstanceUID
    fm.TransferSyntaxUID = ImplicitVRLittleEndian if implicit else ExplicitVRLittleEndian
    fm.ImplementationClassUID, fm.ImplementationVersionName = "1.2.3.4", "POPTEST"
    ds.file_meta, ds.preamble = fm, b"\0" * 128
    ds.is_little_endian, ds.is_implicit_VR = True, implicit
    path = os.path.join(HERE, rel)
    os.makedirs(os.path.dirname(path), exist_ok=True)
    ds.save_as(path, write_like_original=False)


def ct(uid, series, z, image_type, series_number, desc):
    ds = base(CT_CLS, uid, series, "CT", series_number)
    ds.ImageType = image_type
    ds.SeriesDescription, ds.SeriesDate, ds.SeriesTime = desc, "20240102", "101500"
    ds.InstanceCreationDate, ds.InstanceCreationTime = "20240102", "101500"
    ds.FrameOfReferenceUID, ds.PositionReferenceIndicator = FOR, ""
    ds.PixelSpacing, ds.SliceThickness, ds.SliceLocation = [0.5, 0.75], 3, z
    ds.ImagePositionPatient, ds.ImageOrientationPatient = [-10, -20, z], [1, 0, 0, 0, 1, 0]
    ds.RescaleIntercept, ds.RescaleSlope = -1024, 1
    pixels(ds)
    return ds


def control_point(i, weight, gantry=None, direction=None, positions=None):
    cp = item(ControlPointIndex=i, CumulativeMetersetWeight=weight)
    if gantry is not None:
        cp.GantryAngle = gantry
    if direction:
        cp.GantryRotationDirection = direction
    if positions:
        cp.BeamLimitingDevicePositionSequence = Sequence(
            [item(RTBeamLimitingDeviceType=t, LeafJawPositions=p) for t, p in positions])
    cp.is_undefined_length_sequence_item = True
    return cp


def beam(number, name, desc, btype, cps):
    b = item(BeamNumber=number, BeamName=name, BeamDescription=desc, BeamType=btype,
             RadiationType="PHOTON", TreatmentMachineName="TM1", NumberOfWedges=0,
             NumberOfCompensators=0, NumberOfBoli=0, NumberOfBlocks=0,
             FinalCumulativeMetersetWeight=1, NumberOfControlPoints=len(cps))
    b.BeamLimitingDeviceSequence = Sequence([
        item(RTBeamLimitingDeviceType="ASYMX", NumberOfLeafJawPairs=1),
        item(RTBeamLimitingDeviceType="ASYMY", NumberOfLeafJawPairs=1),
        item(RTBeamLimitingDeviceType="MLCX", NumberOfLeafJawPairs=2, LeafPositionBoundaries=[-10, 0, 10])])
    b.ControlPointSequence = Sequence(cps)
    b["ControlPointSequence"].is_undefined_length = True
    b.is_undefined_length_sequence_item = True
    return b


def plan_base(uid, series, label, name, desc):
    ds = base(PLAN_CLS, uid, series, "RTPLAN", 10)
    ds.RTPlanLabel, ds.RTPlanName, ds.RTPlanDescription = label, name, desc
    ds.RTPlanDate, ds.RTPlanTime, ds.RTPlanGeometry = "20240103", "090000", "PATIENT"
    ds.PlanIntent, ds.FrameOfReferenceUID = "CURATIVE", FOR
    ds.ApprovalStatus, ds.ReviewDate, ds.ReviewTime, ds.ReviewerName = "APPROVED", "20240104", "080000", "Doe^John"
    return ds


def make_plan():
    ds = plan_base(PLAN, SER_PLAN, "Plan1", "Plan one", "Test plan")
    ds.ReferencedStructureSetSequence = Sequence([item(ReferencedSOPClassUID=STRUCT_CLS, ReferencedSOPInstanceUID=STRUCT)])
    jaws = [("ASYMX", [-50, 50]), ("ASYMY", [-50, 50])]
    ds.BeamSequence = Sequence([
        beam(1, "Static", "Static beam", "STATIC", [
            control_point(0, 0, 0, "NONE", jaws + [("MLCX", [-5, -5, 5, 5])]),
            control_point(1, 1)]),
        beam(2, "Arc", "Arc beam", "DYNAMIC", [
            control_point(0, 0, 180, "CW", jaws + [("MLCX", [-5, -5, 5, 5])]),
            control_point(1, 0.5, 270, None, [("MLCX", [-4, -4, 6, 6])]),
            control_point(2, 1, 0, None, [("MLCX", [-3, -3, 7, 7])])])])
    ds["BeamSequence"].is_undefined_length = True
    ds.ApplicationSetupSequence = Sequence([item(ApplicationSetupNumber=1, ApplicationSetupName="Setup1", ApplicationSetupType="FLETCHER")])
    return ds


def make_brachy():
    ds = plan_base(BRACHY, SER_BRACHY, "Brachy1", "Brachy plan", "HDR test plan")
    ds.BrachyTreatmentType, ds.BrachyTreatmentTechnique = "HDR", "INTRACAVITARY"
    ds.ApplicationSetupSequence = Sequence([
        item(ApplicationSetupNumber=1, ApplicationSetupName="Setup1", ApplicationSetupType="FLETCHER"),
        item(ApplicationSetupNumber=2, ApplicationSetupName="Setup2", ApplicationSetupType="CYLINDER")])
    return ds


def square(z, h=5):
    return [-h, -h, z, h, -h, z, h, h, z, -h, h, z]


def make_struct():
    ds = base(STRUCT_CLS, STRUCT, SER_STRUCT, "RTSTRUCT", 20)
    ds.StructureSetLabel, ds.StructureSetName, ds.StructureSetDescription = "Struct1", "Struct one", "Test structures"
    ds.StructureSetDate, ds.StructureSetTime = "20240103", "080000"
    images = [item(ReferencedSOPClassUID=CT_CLS, ReferencedSOPInstanceUID=u) for u in (CT1, CT2)]
    series = item(SeriesInstanceUID=SER_CT, ContourImageSequence=Sequence(images))
    study = item(ReferencedSOPClassUID="1.2.840.10008.3.1.2.3.1", ReferencedSOPInstanceUID=STUDY,
                 RTReferencedSeriesSequence=Sequence([series]))
    ds.ReferencedFrameOfReferenceSequence = Sequence([item(FrameOfReferenceUID=FOR, RTReferencedStudySequence=Sequence([study]))])
    ds.StructureSetROISequence = Sequence([
        item(ROINumber=n, ReferencedFrameOfReferenceUID=FOR, ROIName=name, ROIGenerationAlgorithm="MANUAL")
        for n, name in ((1, "Body"), (2, "PTV"))])

    def contour(points):
        return item(ContourGeometricType="CLOSED_PLANAR", NumberOfContourPoints=len(points) // 3, ContourData=points)
    ds.ROIContourSequence = Sequence([
        item(ReferencedROINumber=1, ROIDisplayColor=[255, 0, 0], ContourSequence=Sequence([contour(square(-50)), contour(square(-47))])),
        item(ReferencedROINumber=2, ROIDisplayColor=[0, 255, 0], ContourSequence=Sequence([contour([0, 0, -50, 2, 0, -50, 0, 2, -50])]))])
    ds.RTROIObservationsSequence = Sequence([
        item(ObservationNumber=1, ReferencedROINumber=1, ROIObservationLabel="body", RTROIInterpretedType="EXTERNAL", ROIInterpreter=""),
        item(ObservationNumber=2, ReferencedROINumber=2, RTROIInterpretedType="PTV", ROIInterpreter="")])
    return ds


def make_dose(uid, series, series_number, summation, units, offsets, plans, fraction_group=False, scaling=None, comment=None, z=-50):
    ds = base(DOSE_CLS, uid, series, "RTDOSE", series_number)
    ds.InstanceNumber = series_number
    ds.FrameOfReferenceUID, ds.PositionReferenceIndicator = FOR, ""
    ds.DoseUnits, ds.DoseType, ds.DoseSummationType = units, "PHYSICAL", summation
    if comment:
        ds.DoseComment = comment
    if scaling is not None:
        ds.DoseGridScaling = scaling
    ds.PixelSpacing, ds.SliceThickness = [2, 2], ""
    ds.ImagePositionPatient, ds.ImageOrientationPatient = [-10, -20, z], [1, 0, 0, 0, 1, 0]
    ds.NumberOfFrames, ds.FrameIncrementPointer = len(offsets), Tag(0x3004, 0x000C)
    ds.GridFrameOffsetVector = offsets
    refs = []
    for p in plans:
        r = item(ReferencedSOPClassUID=PLAN_CLS, ReferencedSOPInstanceUID=p)
        if fraction_group:
            r.ReferencedFractionGroupSequence = Sequence([item(ReferencedFractionGroupNumber=1,
                                                               ReferencedBeamSequence=Sequence([item(ReferencedBeamNumber=2)]))])
        refs.append(r)
    if refs:
        ds.ReferencedRTPlanSequence = Sequence(refs)
    pixels(ds, frames=len(offsets), bits=32)
    return ds


def make_rtimage():
    ds = base(RTIMG_CLS, RTIMG, SER_RTIMG, "RTIMAGE", 40)
    ds.ImageType = ["ORIGINAL", "PRIMARY", "PORTAL"]
    ds.InstanceCreationDate, ds.InstanceCreationTime = "20240105", "110000"
    ds.RTImageLabel, ds.RTImageName, ds.RTImageDescription = "Portal1", "Portal image", "Beam 1 portal"
    ds.ConversionType, ds.RTImagePlane = "DI", "NORMAL"
    ds.ReferencedBeamNumber, ds.IsocenterPosition = 1, [1.5, 2.5, 3.5]
    ds.ReferencedRTPlanSequence = Sequence([item(ReferencedSOPClassUID=PLAN_CLS, ReferencedSOPInstanceUID=PLAN)])
    pixels(ds)
    return ds


if __name__ == "__main__":
    save(ct(CT1, SER_CT, -50, ["ORIGINAL", "PRIMARY", "AXIAL"], 2, "CT head"), "sample/ct1.dcm")
    c2 = ct(CT2, SER_CT, -47, ["ORIGINAL", "PRIMARY", "AXIAL"], 2, "CT head")
    c2.InstanceNumber = 2
    save(c2, "sample/ct2.dcm", implicit=True)
    save(ct(LOC, SER_LOC, -50, ["ORIGINAL", "PRIMARY", "LOCALIZER"], 1, "Scout"), "sample/localizer.dcm")
    save(make_plan(), "sample/plan.dcm")
    save(make_struct(), "sample/struct.dcm", implicit=True)
    save(make_dose(DOSE, SER_DOSE, 30, "BEAM", "GY", [-50, -47, -44], [PLAN], True, 0.001, "beam dose"), "sample/dose.dcm")
    save(make_rtimage(), "sample/rtimage.dcm")
    with open(os.path.join(HERE, "sample/notes.txt"), "w") as f:
        f.write("not a DICOM file\n")
    save(make_dose(DOSE_REL, SER_DOSE_REL, 31, "PLAN", "RELATIVE", [0, 2, 4], [PLAN]), "extra/dose_relative.dcm")
    save(make_dose(DOSE_UNAL, SER_DOSE_UNAL, 32, "MULTI_PLAN", "CGY", [5, 7, 9], [PLAN, OTHER_PLAN], scaling=0.001), "extra/dose_unaligned.dcm")
    save(make_dose(DOSE_UNK, SER_DOSE_UNK, 33, "OTHER", "GY", [0], [], scaling=0.001), "extra/dose_unknown.dcm")
    save(make_brachy(), "extra/brachy.dcm")
    bad = make_struct()
    bad.SOPInstanceUID = R + "4.6"
    bad.StructureSetROISequence[1].ROINumber = 1
    save(bad, "bad/struct_duplicate_roi.dcm")
