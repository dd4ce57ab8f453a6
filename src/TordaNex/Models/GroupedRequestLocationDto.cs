/*
 * A group of requests, carrying a LongName, for a grouped list.
 */
using System.Collections.ObjectModel;

namespace TordaNex.Models
{
    public class GroupedRequestLocationDto : ObservableCollection<RequestLocationDto>
    {
        public string LongName { get; set; }
    }
}
