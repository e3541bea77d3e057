/*
 * Exposes the tool framework, the director and localization as controller actions. Most actions
 * forward one call and wrap the result in Ok. The three warranty actions first build the code
 * through WarrantyCode, which checks the framework's history for a matching failed run. Each of
 * them answers NotFound when no such run exists, and only then returns, submits or renders the
 * code as a QR image. GetPassId also reads that history, but looks for the latest passing run of a
 * test.
 */
using Interfaces;
using Microsoft.AspNetCore.Mvc;
using QRCoder;
using System;
using System.Linq;
using ToolFrameworkPackage;

namespace HPSystemsTools
{
    public class FrameworkController : ControllerBase
    {
        private IToolFramework framework;
        private ISureCheckDirector director;
        private Settings settings;
        private ILocalizeContext localize;

        public FrameworkController(IToolFramework framework, ISureCheckDirector director, Settings settings, ISystemInfo system, ILocalizeContext localize)
        {
            this.framework = framework;
            this.director = director;
            this.settings = settings;
            this.localize = localize;
        }

        public IActionResult SendFeedback(bool helpful, string message, string subContext)
        {
            director.SendFeedback(helpful, message, subContext);
            return Ok();
        }

        public IActionResult SendEvent(string level, string source, bool accepted, string comments)
        {
            director.SendEvent(level, source, accepted, comments);
            return Ok();
        }

        public IActionResult GetLocale()
        {
            return Ok(localize.GetLocale());
        }

        public IActionResult ApplicationName()
        {
            return Ok(localize.Localize("ApplicationName"));
        }

        public IActionResult ApplicationPurpose()
        {
            return Ok(localize.Localize("ApplicationPurpose"));
        }

        public IActionResult Load()
        {
            return Ok(framework.Load(settings.ToolsPath));
        }

        public IActionResult GroupLoad()
        {
            // GroupBy keeps groups in the order their first tool appears. Each TestGroup gets the
            // group's key as its name and the Ids of its tools, in the order they were listed.
            return Ok(framework.ToolsAbout().GroupBy(t => t.Group).Select(g => new TestGroup { Name = g.Key, Tests = g.Select(t => t.Id).ToList() }).ToList());
        }

        public IActionResult Stage(Guid id)
        {
            return Ok(framework.Stage(id));
        }

        public IActionResult UnStage(Guid id)
        {
            return Ok(framework.UnStage(id));
        }

        public IActionResult Instance(Guid id, int count)
        {
            framework.Instance(id, count);
            return Ok();
        }

        public IActionResult GetStatus()
        {
            return Ok(framework.Status);
        }

        public IActionResult GetHistory()
        {
            return Ok(framework.History);
        }

        public IActionResult LogData(Guid testId, DateTime start, DateTime end)
        {
            return Ok(framework.LogData(testId, start, end));
        }

        /// <summary>
        /// Same as the overload above, but narrowed to one instance of the test.
        /// </summary>
        public IActionResult LogData(Guid testId, int instance, DateTime start, DateTime end)
        {
            return Ok(framework.LogData(testId, instance, start, end));
        }

        public IActionResult javascript(Guid id)
        {
            return Ok(framework.Javascript(id));
        }

        public IActionResult html(Guid id)
        {
            return Ok(framework.Html(id));
        }

        public IActionResult GetWarrantyCode(string failureId, Guid testId)
        {
            var code = WarrantyCode(failureId, testId);
            // The cast gives both branches of the conditional one type, since NotFound and Ok
            // return different result classes.
            return code == null ? (IActionResult)NotFound() : Ok(code);
        }

        public IActionResult SubmitWarrantyCode(string failureId, Guid testId)
        {
            var code = WarrantyCode(failureId, testId);
            if (code == null)
            {
                return NotFound();
            }

            director.SubmitWarrantyCode(code);
            return Ok(code);
        }

        public IActionResult GetQRCode(string failureId, Guid testId)
        {
            var code = WarrantyCode(failureId, testId);
            if (code == null)
            {
                return NotFound();
            }

            // The code is drawn as PNG bytes at error-correction level Q with 10 pixels per
            // module, then sent as a Base64 string.
            return Ok(Convert.ToBase64String(PngByteQRCodeHelper.GetQRCode(code, QRCodeGenerator.ECCLevel.Q, 10)));
        }

        public IActionResult GetPassId(Guid testId)
        {
            // Among passing runs of the test, ordering by EndTime and taking the last gives the
            // most recently finished one; its Id is returned as a string.
            var run = framework.History.Where(r => r.TestId == testId && r.Passed).OrderBy(r => r.EndTime).LastOrDefault();
            return run == null ? (IActionResult)NotFound() : Ok(run.Id.ToString());
        }

        /// <summary>
        /// The warranty code of a failed run of the test in the history: its failure id, then the
        /// test id. Null when the history holds no such run.
        /// </summary>
        private string WarrantyCode(string failureId, Guid testId)
        {
            // A run counts only if it has the same test id, did not pass, and has a FailureId
            // equal to the given one under ordinal comparison.
            if (!framework.History.Any(r => r.TestId == testId && !r.Passed && r.FailureId == failureId))
            {
                return null;
            }

            // N prints the Guid as 32 hex digits without hyphens, and the whole string is
            // uppercased, failure id included: "ab7" with 0f8fad5b-d9cb-469f-a165-70867728950e
            // gives "AB7-0F8FAD5BD9CB469FA16570867728950E".
            return string.Format("{0}-{1:N}", failureId, testId).ToUpperInvariant();
        }
    }
}
