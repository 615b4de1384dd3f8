/*
 * Wraps one UpdateModel as a row of the golf maps checklist, copying its name, preview image path,
 * info link and install size from the update's recommended content when constructed.
 */
using System;
using System.Linq;
using Dorleren.Cartography.MapUpdate.Client.Core.Models;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.CoreLibrary;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Interrogator.MapContent.Golf
{
    public partial class GolfMapsViewModel
	{
		public class GolfRegionListItem : NotifyOnUIThreadObservableObject
		{
			#region Mutators

			private bool m_canCheck;

			public CoreMapUpdateDto Update { get; private set; }
			public UpdateModel Model { get; private set; }
			public string DisplayName { get; private set; }
			public string PreviewImageUrl { get; private set; }
			public string InfoUrl { get; private set; }
			public long Size { get; private set; }
			public bool IsChecked { get; set; }
			public bool CanCheck
			{
				get { return m_canCheck; }
				set
				{
					// Raises the change only when the value differs, since the parent view model
					// assigns CanCheck to every item after each toggle.
					if (m_canCheck != value)
					{
						m_canCheck = value;
						RaisePropertyChanged(() => CanCheck);
					}
				}
			}

			#endregion

			internal GolfRegionListItem(UpdateModel model)
			{
				this.Model = model;

				// The model's Dto must be a CoreMapUpdateDto; any other type makes this cast
				// throw.
				var update = (CoreMapUpdateDto)model.Dto;
				var content = update.RecommendedContent;

				this.Update = update;
				this.DisplayName = content.DisplayName;
				// A region without a preview image gets no preview URL.
				this.PreviewImageUrl = content.PreviewFiles.FirstOrDefault(x => x.Type == CoreFileType.PreviewImage)?.RemoteFullPath;
				this.InfoUrl = "http://sites.example/clsearch/intosports/golfcourse.html";
				// Size is in KB and is the key the parent list sorts on.
				this.Size = content.GetTotalInstallKB();
				this.IsChecked = false;
				this.CanCheck = true;
			}
		}
	}
}
