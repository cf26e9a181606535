/*
 * Lists the kinds of document or request a Document can carry.
 */
namespace RalriDex.Core.Models
{
    public enum DocumentType { PDF, DATAMAX, REQUEST,REQUESTCLIENTID,REQUESTTESTPRINT }
    
}
