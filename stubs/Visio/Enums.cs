// Stand-in for the Visio primary interop assembly (Microsoft.Office.Interop.Visio): the Vis*
// constants the add-in names, with Visio's documented numeric values. visCmdWindowLinkedData,
// the shape-layout cell indices and visGraphicExpression are this stand-in's own numbers.
namespace Microsoft.Office.Interop.Visio
{
    /// <summary>
    /// Event codes are built by adding flags, as Document.Close adds visEvtDel and visEvtDoc.
    /// Several members share a number, so converting a code back to a name can give either member.
    /// </summary>
    public enum VisEventCodes
    {
        visEvtIdMostRecent = 0, visEvtCodeDocCreate = 1, visEvtCodeDocOpen = 2, visEvtCodeDocSave = 3, visEvtCodeDocSaveAs = 4,
        visEvtWindow = 1, visEvtDoc = 2, visEvtStyle = 4, visEvtMaster = 8, visEvtPage = 16, visEvtBeforeQuit = 16,
        visEvtDataRecordset = 32, visEvtShape = 64, visEvtMarker = 256, visEvtCell = 2048, visEvtApp = 4096,
        visEvtMod = 8192, visEvtDel = 16384, visEvtAdd = 32768
    }
    public enum VisSectionIndices : short { visSectionFirst = 0, visSectionObject = 1, visSectionCharacter = 3, visSectionParagraph = 4, visSectionScratch = 6, visSectionConnectionPts = 7, visSectionUser = 242, visSectionProp = 243 }
    public enum VisRowIndices : short { visRowLast = -2, visRowInval = -1, visRowFirst = 0, visRowConnectionPts = 0, visRowXFormOut = 1, visRowLine = 2, visRowFill = 3, visRowXForm1D = 4, visRowEvent = 5, visRowPage = 10, visRowShapeLayout = 23 }
    public enum VisCellIndices : short
    {
        visXFormPinX = 0, visXFormPinY = 1, visXFormWidth = 2, visXFormHeight = 3, visXFormLocPinX = 4, visXFormLocPinY = 5, visXFormAngle = 6,
        vis1DBeginX = 0, vis1DBeginY = 1, vis1DEndX = 2, vis1DEndY = 3, visX = 0, visY = 1, visPageWidth = 0, visPageHeight = 1,
        visSLORouteStyle = 5, visSLOLineRouteExt = 19
    }
    public enum VisRowTags : short { visTagDefault = 0, visTagCnnctPt = 153 }
    public enum VisExistsFlags : short { visExistsAnywhere = 0, visExistsLocally = 1, visExistsInherited = 2 }
    public enum VisDocumentTypes { visDocTypeInval = 0, visTypeDrawing = 1, visTypeStencil = 2, visTypeTemplate = 3 }
    public enum VisRibbonXModes { visRXModeNone = 0, visRXModeDrawing = 1, visRXModeStencil = 2, visRXModePrintPreview = 4 }
    public enum VisMeasurementSystem { visMSDefault = 0, visMSMetric = 1, visMSUS = 2 }
    public enum VisUICmdEnum { visCmdWindowLinkedData = 2106 }
    public enum VisUIButtonState : short { visButtonUp = 0, visButtonDown = -1 }
    public enum VisUIObjSets { visUIObjSetNoDocument = 1, visUIObjSetDrawing = 2, visUIObjSetStencil = 3, visUIObjSetShapeSheet = 4, visUIObjSetPrintPreview = 7 }
    public enum VisGraphicField { visGraphicExpression = 1 }
    public enum VisGraphicPositionHorizontal { visGPHFarLeft = 0, visGPHLeftEdge = 1, visGPHLeft = 2, visGPHCenter = 3, visGPHRight = 4, visGPHRightEdge = 5, visGPHFarRight = 6 }
    public enum VisGraphicPositionVertical { visGPVBelow = 0, visGPVBottomEdge = 1, visGPVBottom = 2, visGPVMiddle = 3, visGPVTop = 4, visGPVTopEdge = 5, visGPVAbove = 6 }

    public interface IVisEventProc
    {
        object VisEventProc(short eventCode, object source, int eventID, int eventSeqNum, object subject, object moreInfo);
    }
}
