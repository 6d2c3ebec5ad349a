/*
 * Tooltip kinds; Lose is the only one defined.
 */
namespace SolreTec.Common.Models
{
    public enum SModelTooltipType
    {
        Lose,
    }
}
