using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;
using OSOT.CloudTemplate;
using RalmeTec.CloudTemplate;
using RalmeTec.LocalTemplate;
using RalmeTec.Model;

namespace RalmeTec.ViewModel
{
    /// <summary>
    /// A row of the public templates page: a repository template, whether the local templates
    /// have it (download, update, up to date) and whether this user likes it.
    /// </summary>
    public class PublicTemplateItem : INotifyPropertyChanged
    {
        private PublicTemplateManager.Status _status;
        private bool _isLiked;

        public event PropertyChangedEventHandler PropertyChanged;

        public PublicTemplateItem(TemplateInfo info)
        {
            Info = info;
        }

        public TemplateInfo Info { get; }

        public PublicTemplateManager.Status Status { get => _status; set => Set(ref _status, value); }

        public bool IsLiked { get => _isLiked; set => Set(ref _isLiked, value); }

        public int Likes
        {
            get => Info.Likes;
            set
            {
                Info.Likes = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Likes)));
            }
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// The repository's templates (empty when no repository answers), each with its download
        /// status against the local templates and its liked mark.
        /// </summary>
        public static List<PublicTemplateItem> LoadAll(ListFilter filter)
        {
            List<string> likedIds = PublicTemplateManager.GetLikedIds() ?? new List<string>();
            List<TemplateMark> localMarks = LocalTemplateManager.GetAllLocalTemplateMark();
            List<TemplateInfo> infos = PublicTemplateManager.ListAllPublicTemplates(filter) ?? new List<TemplateInfo>();

            return infos.Select(info => new PublicTemplateItem(info)
            {
                Status = PublicTemplateManager.GetDownloadStatus(new TemplateMark { Id = info.Id, Version = info.Version }, localMarks),
                IsLiked = likedIds.Contains(info.Id),
            }).ToList();
        }

        /// <summary>
        /// Downloads the template into the Renvivan templates folder; false when no repository
        /// has it.
        /// </summary>
        public bool Download()
        {
            string content = PublicTemplateManager.Download(Info.Id);
            if (content == null)
            {
                return false;
            }

            LocalTemplateManager.DownloadPublicTemplate(Info, content);
            Status = PublicTemplateManager.GetDownloadStatus(new TemplateMark { Id = Info.Id, Version = Info.Version },
                LocalTemplateManager.GetAllLocalTemplateMark());
            return true;
        }

        /// <summary>
        /// Likes the template, or takes the like back when it is liked; false when no repository
        /// took the change.
        /// </summary>
        public bool ToggleLike()
        {
            bool done = IsLiked ? PublicTemplateManager.Unlike(Info.Id) : PublicTemplateManager.Like(Info.Id);
            if (done)
            {
                IsLiked = !IsLiked;
                Likes += IsLiked ? 1 : -1;
            }
            return done;
        }

        /// <summary>
        /// The template's change log in the repository (empty when there is none).
        /// </summary>
        public List<ChangeLog> GetChangeLogs()
        {
            string changeLogText = PublicTemplateManager.GetChangeLog(Info.Id);
            if (string.IsNullOrEmpty(changeLogText))
            {
                return new List<ChangeLog>();
            }

            var changeLogXml = new XmlDocument();
            changeLogXml.LoadXml(changeLogText);
            return PublicTemplateManager.ParseChangeLog(changeLogXml);
        }
    }
}
