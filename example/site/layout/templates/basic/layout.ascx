<%@ Control Language="C#" %><div class="layout">basic layout</div>
