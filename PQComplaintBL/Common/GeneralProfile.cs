/*
 * AutoMapper profile whose constructor registers no mappings, so it contributes no type maps.
 */
using AutoMapper;

namespace PQComplaintBL.Common
{
    public class GeneralProfile : Profile
    {
        public GeneralProfile() { }

    }
}
