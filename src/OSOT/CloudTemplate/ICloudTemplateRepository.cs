/*
 * Declares cloud template access: filtered listing, updating, downloading by id, liking and
 * unliking, and fetching liked ids, repositories and a change log.
 */
using System.Collections.Generic;

namespace OSOT.CloudTemplate
{
    public interface ICloudTemplateRepository
    {
        List<TemplateInfo> List(ListFilter filter);
        int Update(TemplateInfo t);
        string Download(string id);
        bool Like(string id);
        bool Unlike(string id);
        List<string> GetLikedIds();
        List<string> GetRepositories();
        string GetChangeLog(string id);
    }
}
