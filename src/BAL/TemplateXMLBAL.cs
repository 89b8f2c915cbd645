/*
 * Thin instance wrapper over TemplateCollectionManager's static members: it lists embedded
 * template names and reads, checks or sets the template folder. Setting the path writes shared
 * static state, so the change is seen by every caller.
 */
using RalmeTec.Model;
using RalmeTec.DAL;
using RalmeTec.DataAccess;

namespace RalmeTec.BAL
{
    public class TemplateXMLBAL
    {
        public string[] GetTemplateNames()
        {
            return TemplateCollectionManager.GetEmbeddedTemplateNames();
        }

        public string GetRepositoryPath() {
            return TemplateCollectionManager.AppTemplateFolder;
        }


        public bool IsDefaultRepository() {

            return TemplateCollectionManager.IsDefaultRepos();
        }

        public void SetRepositoryPath(string path) {
            TemplateCollectionManager.AppTemplateFolder = path;
        }
    }
}
