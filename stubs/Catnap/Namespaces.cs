// Stand-in for the Catnap ORM: namespaces the app imports without using anything from them.
namespace Catnap.Citeria { internal static class Placeholder { } }
namespace Catnap.Citeria.Operations { internal static class Placeholder { } }
namespace Catnap.Extensions { internal static class Placeholder { } }
namespace Catnap.ComponentModel { internal static class Placeholder { } }
namespace Catnap.Orm { internal static class Placeholder { } }
namespace Catnap.Linq { internal static class Placeholder { } }
namespace Catnap.Domain.Map { internal static class Placeholder { } }
namespace Catnap.Fluently { internal static class Placeholder { } }
namespace Catnap.Patterns.Specification { internal static class Placeholder { } }
