// Namespaces that the controllers import but use nothing from
namespace Renraro.Lib.Logging { }
namespace Pims.Web.Diagnostics { }
namespace Pims.Util.Extensions { }
namespace Renraro.Logic.StandardItems { }
namespace Renraro.ClientAPI.Utilities.Web.Services { }
namespace Pims.Sql { }
namespace Pims.Dal.Interfaces { }
namespace Renraro.Model.SesInfoBuilder { }
namespace Pims.Utils.Require { }
namespace Renraro.Lib.Security.Pims { }
namespace Renraro.Api.Exceptions { }
namespace Pims.Web.Client { }
namespace Pims.Web.Handlers { }
namespace Renraro.Web.Logic { }
