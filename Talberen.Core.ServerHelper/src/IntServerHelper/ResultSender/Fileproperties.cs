/*
 * Names two file properties: a version and an ROI log.
 */
namespace Talberen.Core.IntServerHelper.ResultSender
{
    public enum Fileproperties
    {
        Version,
        RoiLog
    }
}
