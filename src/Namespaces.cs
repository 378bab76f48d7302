// Namespaces the popups import (`using Ad;`, `using Metrics;`) but take nothing from; declaring
// them is enough for the imports to resolve.
namespace Ad {}
namespace Metrics {}
